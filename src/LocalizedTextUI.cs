/*
 * Shows localized text on the attached UI Text. The component is cached before Register because
 * Register may call SetText right away.
 */
using UnityEngine;
using UnityEngine.UI;

public class LocalizedTextUI : LocalizedBase
{
    Text text;

    void Awake()
    {
        this.text = this.GetComponent<Text>();
        SolroVex.Localization.Instance.Register(this.languageId, this);
    }

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    void OnEnable()
    {
        // Refreshes on enable, because language changes skip inactive components.
        this.text.text = SolroVex.Localization.Instance.GetText(this.languageId);
    }

    public override void SetText(string str)
    {
        this.text.text = str;
    }
}
