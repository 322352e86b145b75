using UnityEngine;

namespace Catedral
{
    // Textos em dois idiomas: português quando o jogo roda em português, senão inglês.
    internal static class Lang
    {
        static SystemLanguage? _seen;
        static int _version;

        /// <summary>
        /// Goes up each time the language is seen to change, so caches of translated text know to
        /// empty themselves.
        /// </summary>
        public static int Version
        {
            get { Check(); return _version; }
        }

        public static string T(string pt, string en)
        {
            Check();
            return _seen == SystemLanguage.Portuguese ? pt : en;
        }

        static void Check()
        {
            var now = Application.systemLanguage;
            if (_seen == now) return;
            if (_seen.HasValue) _version++;
            _seen = now;
        }
    }
}
