/*
 * Base for localized components keyed by languageId; SetText and SetImage do nothing, and
 * OnDestroy unregisters the key.
 */
using UnityEngine;

public class LocalizedBase : MonoBehaviour
{
    public string languageId;

    public virtual void SetText( string str )
    {
        
    }

    public virtual void SetImage(Sprite sprite)
    {

    }
    void OnDestroy()
    {
        SolroVex.Localization.Instance.UnRegister(languageId);
    }
}
