/*
 * Keeps one lazily created registry that loads an XML string table for the current language and
 * pushes text and sprites to registered components by key. Text is parsed at once into source and
 * display strings, with Arabic reshaped for display. Sprites load asynchronously, and Update,
 * which must be ticked, stores each finished one and pushes it to every component registered under
 * its key. Changing Language reloads the table and refreshes active text components; inactive ones
 * fetch the text in their own OnEnable.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using ArabicSupport;
using UnityEngine.UI;

namespace SolroVex
{
    public class Localization : ScheduleItemBase
    {
        public enum LanguageType
        {
            English,
            Chinese,
            Arabic,
        }

        private LanguageType _language;
        public LanguageType Language
        {
            get { return this._language; }
            set
            {
                if (this._language == value)
                {
                    return;
                }

                this._language = value;
                // Sprites are not pushed here: the reload queues new async loads that Update
                // delivers.
                ReadConfigFile(_language);
                foreach (var pair in registerTextMap)
                {
                    foreach (var refText in pair.Value)
                    {
                        // Inactive components are skipped and read GetText when enabled; a key
                        // missing from the new table shows the key itself.
                        if (refText.isActiveAndEnabled)
                        {
                            if (textMap.ContainsKey(pair.Key))
                            {
                                refText.SetText(textMap[pair.Key].Value);
                            }
                            else
                            {
                                refText.SetText(pair.Key);
                            }
                        }
                    }
                }
            }
        }



        static Localization _instance = null;
        public static Localization Instance {
            get {
                if (Localization._instance == null)
                {
                    // Init runs after the field is set, so its own uses of Instance get this same
                    // object instead of creating another.
                    Localization._instance = new Localization();
                    Localization._instance.Init();
                }
                return Localization._instance;
            }
        }

        Dictionary<LanguageType, string> lanConfFiles = new Dictionary<LanguageType, string>();
        private Dictionary<string, List<LocalizedBase>> registerTextMap = new Dictionary<string, List<LocalizedBase>>();
        /// <summary>
        /// Maps each id to (source text, display text); the two differ only for Arabic.
        /// </summary>
        private Dictionary<string, KeyValuePair<string, string>> textMap = new Dictionary<string, KeyValuePair<string, string>>();

        private Dictionary<string, List<LocalizedImage>> registerImageMap = new Dictionary<string, List<LocalizedImage>>();
        private Dictionary<string, Sprite> imageMap = new Dictionary<string, Sprite>();
        /// <summary>
        /// Pending async sprite loads with the id each belongs to; Update drains them.
        /// </summary>
        private Dictionary<ResourceRequest, string> resRequestMap = new Dictionary<ResourceRequest, string>();

        void Init()
        {
            // Any Chinese variant selects Chinese; every other system language falls back to
            // English.
            if (Application.systemLanguage == SystemLanguage.Arabic)
            {
                _language = LanguageType.Arabic;
            }
            else if (Application.systemLanguage == SystemLanguage.Chinese || Application.systemLanguage == SystemLanguage.ChineseSimplified
                || Application.systemLanguage == SystemLanguage.ChineseTraditional)
            {
                _language = LanguageType.Chinese;
            }
            else
            {
                _language = LanguageType.English;
            }


            Instance.lanConfFiles.Add(LanguageType.English, ("localization/english"));
            Instance.lanConfFiles.Add(LanguageType.Chinese, ("localization/chinese"));
            Instance.lanConfFiles.Add(LanguageType.Arabic,  ("localization/arabic"));
            ReadConfigFile(this._language);
        }

        void ReadConfigFile(LanguageType lan)
        {
            if (!this.lanConfFiles.ContainsKey(lan))
            {
                Debug.LogError("Not Find Language File With:" + lan);
                return;
            }
            TextAsset syncResourceObject = Resources.Load<TextAsset>(this.lanConfFiles[lan]);
            XmlDocument rootDoc = new XmlDocument();
            // A null resolver stops the parser from fetching external entities or DTDs.
            rootDoc.XmlResolver = null;
            rootDoc.LoadXml(syncResourceObject.text);

            XmlNode rootElement = rootDoc.SelectSingleNode("root");
            XmlNodeList contentList = rootElement.ChildNodes;
            // Only text is reset; sprites in imageMap stay until a later load for the same id
            // replaces them.
            this.textMap.Clear();
            // Every child of root is cast to XmlElement and read for id, text and image; a
            // repeated id with text makes Add throw.
            foreach (XmlElement item in contentList)
            {
                string id = item.GetAttribute("id");

                string text = item.GetAttribute("text");
                // GetAttribute returns an empty string for a missing attribute, so an entry
                // without text adds nothing here.
                if (text != null && text.Length > 0)
                {
                    if ( lan == LanguageType.Arabic )
                    {
                        // ArabicFixer reshapes the display text; the original stays as the pair's
                        // Key for GetSrcText.
                        this.textMap.Add(id, new KeyValuePair<string, string>(text, ArabicFixer.Fix(text, true, false)));
                    }
                    else
                    {
                        this.textMap.Add(id, new KeyValuePair<string, string>(text, text));
                    }
                }

                string image = item.GetAttribute("image");
                if (image != null && image.Length > 0)
                {
                    ResourceRequest request = Resources.LoadAsync<Sprite>(image);
                    this.resRequestMap.Add(request, id);
                }
            }

            rootDoc = null;
            // The XML asset is released once parsed; textMap already holds its strings.
            Resources.UnloadAsset(syncResourceObject);
        }

        /// <summary>
        /// Adds the component under the id once and ignores a repeat. If the table has the id, the
        /// text is pushed at once; otherwise nothing is pushed here.
        /// </summary>
        public void Register(string LanId, LocalizedBase localtext)
        {
            if (this.registerTextMap.ContainsKey(LanId))
            {
                List<LocalizedBase> refTextSet = this.registerTextMap[LanId];
                if (refTextSet.Contains(localtext))
                {
                    return;
                }
                refTextSet.Add(localtext);
                if (this.textMap.ContainsKey(LanId))
                {
                    localtext.SetText(this.textMap[LanId].Value);
                }
            }
            else
            {
                List<LocalizedBase> refTextSet = new List<LocalizedBase>();
                refTextSet.Add(localtext);
                this.registerTextMap.Add(LanId, refTextSet);
                if (this.textMap.ContainsKey(LanId))
                {
                    localtext.SetText(this.textMap[LanId].Value);
                }
            }
        }

        /// <summary>
        /// Image overload, chosen when the argument's static type is LocalizedImage; it pushes the
        /// sprite only if its load has already finished.
        /// </summary>
        public void Register(string LanId, LocalizedImage localImage)
        {
            if (this.registerImageMap.ContainsKey(LanId))
            {
                List<LocalizedImage> refImageSet = this.registerImageMap[LanId];
                if (refImageSet.Contains(localImage))
                {
                    return;
                }
                refImageSet.Add(localImage);
                if (this.imageMap.ContainsKey(LanId))
                {
                    localImage.SetImage(this.imageMap[LanId]);
                }
            }
            else
            {
                List<LocalizedImage> refImageSet = new List<LocalizedImage>();
                refImageSet.Add(localImage);
                this.registerImageMap.Add(LanId, refImageSet);
                if (this.imageMap.ContainsKey(LanId))
                {
                    localImage.SetImage(this.imageMap[LanId]);
                }
            }
        }


        /// <summary>
        /// Drops the whole list for the id, so every component sharing that key stops receiving
        /// updates, not just the caller.
        /// </summary>
        public void UnRegister(string LanId)
        {
            this.registerTextMap.Remove(LanId);
            this.registerImageMap.Remove(LanId);
        }

        public string GetText(string LanId )
        {
            if (this.textMap.ContainsKey(LanId))
            {
                return this.textMap[LanId].Value;
            }
            // Unknown ids return the id itself, so a missing entry shows its key.
            return LanId;
        }

        public Sprite GetImage(string LanId)
        {
            if (this.imageMap.ContainsKey(LanId))
            {
                return this.imageMap[LanId];
            }
            return null;
        }

        /// <summary>
        /// Returns the unshaped source string, which differs from GetText only for Arabic.
        /// </summary>
        public string GetSrcText( string LanId )
        {
            if (this.textMap.ContainsKey(LanId))
            {
                return this.textMap[LanId].Key;
            }
            return LanId;
        }

        /// <summary>
        /// Shapes any text only when the current language is Arabic; LocalizedArabicText shapes it
        /// always.
        /// </summary>
        public static string LocalizedText(string text)
        {
            if (Instance.Language == LanguageType.Arabic )
            {
                return ArabicFixer.Fix(text, true, false);
            }
            return text;
        }

        public static string LocalizedArabicText(string text)
        {
            return ArabicFixer.Fix(text, true, false);
        }

        public override void Update(float dt)
        {
            // Finished requests are gathered first and removed after the loop, because removing
            // from a dictionary while enumerating it throws.
            List<ResourceRequest> waitRemoveList = new List<ResourceRequest>();
            foreach (KeyValuePair<ResourceRequest, string> pair in this.resRequestMap)
            {
                string id = pair.Value;
                if (pair.Key.isDone)
                {
                    // A null or non-Sprite asset stores null, which LocalizedImage.SetImage
                    // ignores.
                    Sprite sprite = pair.Key.asset as Sprite;
                    this.imageMap[id] = sprite;

                    if (this.registerImageMap.ContainsKey(id))
                    {
                        List<LocalizedImage> imageSet = this.registerImageMap[id];
                        foreach (LocalizedImage localImage in imageSet)
                        {
                            // Pushed to every registered image, active or not.
                            localImage.SetImage(sprite);
                        }
                    }

                    waitRemoveList.Add(pair.Key);
                }
            }
            foreach (ResourceRequest item in waitRemoveList)
            {
                this.resRequestMap.Remove(item);
            }
        }
    }

}
