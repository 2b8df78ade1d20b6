/*
 * Shows a localized sprite on the attached Image, resized to the sprite's native size when
 * setNativeSize is set.
 */
using UnityEngine;
using UnityEngine.UI;

public class LocalizedImage : LocalizedBase
{
    Image img = null;

    public bool setNativeSize = true;

    void Awake()
    {
        this.img = this.GetComponent<Image>();
        // The Image is cached first because Register may call SetImage at once if the sprite is
        // already loaded.
        SolroVex.Localization.Instance.Register(this.languageId, this);
    }

    public override void SetImage(Sprite sprite)
    {
        if (sprite == null)
        {
            return;
        }
        this.img.sprite = sprite;
        if (this.setNativeSize)
        {
            this.img.SetNativeSize();
        }
    }

    void OnEnable()
    {
        Sprite st = SolroVex.Localization.Instance.GetImage(this.languageId);
        // A sprite still loading leaves the current one in place; Localization.Update pushes it
        // later.
        if ( st == null )
        {
            return;
        }
        this.img.sprite = st;
        if (this.setNativeSize)
        {
            this.img.SetNativeSize();
        }
    }

    void OnDestroy()
    {
        SolroVex.Localization.Instance.UnRegister(this.languageId);
    }
}
