// Stand-in for I2 Localization's Localize, LocalizationParamsManager and LocalizationManager (I2 Localization
// asset; not rebuilt here): English only. Terms come from a term table the game ships, loaded by the Player with
// `LocalizationManager.LoadTerms(path)` (a UTF-8 text file, one `term<TAB>text` a line, `\n` in the text for a
// line break); a missing term shows as itself. Localize writes its term's text into the TMP text on its
// GameObject, with the `{[NAME]}` parameters of the LocalizationParamsManager there filled in.
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;

namespace I2.Loc
{
    public static partial class LocalizationManager
    {
        private static readonly Dictionary<string, string> _terms = new Dictionary<string, string>();

        public static string CurrentLanguageCode => "en";

        public static string GetTermTranslation(string Term) =>
            Term != null && _terms.TryGetValue(Term, out var text) ? text : Term;

        // For the Player: adds the terms of a table file (later entries replace earlier ones).
        public static void LoadTerms(string path)
        {
            foreach (var line in File.ReadAllLines(path))
            {
                int tab = line.IndexOf('\t');
                if (tab > 0) _terms[line.Substring(0, tab)] = line.Substring(tab + 1).Replace("\\n", "\n");
            }
        }
    }

    public partial class Localize : MonoBehaviour
    {
        public string Term;   // set by the scene, as the component's inspector field would be

        public void SetTerm(string primary)
        {
            Term = primary;
            OnLocalize();
        }

        private void OnEnable() => OnLocalize();

        internal void OnLocalize()
        {
            var target = GetComponent<TMP_Text>();
            if (target == null) return;
            if (string.IsNullOrEmpty(Term)) Term = target.text;   // with no term set, the text is the term
            if (string.IsNullOrEmpty(Term)) return;
            string text = LocalizationManager.GetTermTranslation(Term);
            var parameters = GetComponent<LocalizationParamsManager>();
            target.text = parameters != null ? parameters.Apply(text) : text;
        }
    }

    public partial class LocalizationParamsManager : MonoBehaviour
    {
        [System.NonSerialized] private Dictionary<string, string> _params;

        public void SetParameterValue(string ParamName, string ParamValue, bool localize = true)
        {
            (_params ??= new Dictionary<string, string>())[ParamName] = ParamValue;
            var localizer = GetComponent<Localize>();
            if (localize && localizer != null) localizer.OnLocalize();
        }

        internal string Apply(string text)
        {
            if (_params != null)
                foreach (var p in _params) text = text.Replace("{[" + p.Key + "]}", p.Value);
            return text;
        }
    }
}
