/*
 * Keeps one on/off flag per map icon kind and stores the flags as key=1/0 lines in a text file
 * under Unity's persistent data path. Load reads the file once. Every Toggle or SetAll call
 * rewrites the whole file at once through a temporary file. Read or write failures are logged and
 * the in-memory flags stay in use.
 */
using System;
using System.IO;
using Catedral;

namespace ChestFinder
{
    // Chaves da legenda dos ícones do mapa, gravadas num arquivo de texto (chave=1/0).
    internal static class IconToggles
    {
        const string FileName = "chestfinder-icones.txt";

        /// <summary>
        /// Every array here is indexed by (int)kind, so position i in each array belongs to the
        /// same kind.
        /// </summary>
        static readonly string[] Keys = { "baus", "entrada", "jogadores", "pets", "lore", "armas" };
        static readonly string[] NamesPt = { "Baús", "Entrada da caverna", "Jogadores", "Pets", "Registros de lore", "Armas no chão" };
        static readonly string[] NamesEn = { "Chests", "Cave entrance", "Players", "Pets", "Lore logs", "Dropped weapons" };

        /// <summary>
        /// Default for every kind, and the value kept for any key the file lacks.
        /// </summary>
        static readonly bool[] On = { true, true, true, true, true, true };
        static string _path;
        static bool _loaded;

        static string FilePath
        {
            get
            {
                // The path is built on first use and then reused.
                if (_path == null)
                    _path = Path.Combine(UnityEngine.Application.persistentDataPath, "TordaNia", FileName);
                return _path;
            }
        }

        public static bool Get(IconKind kind) => On[(int)kind];

        public static string Name(IconKind kind) => Lang.T(NamesPt[(int)kind], NamesEn[(int)kind]);

        public static void Toggle(IconKind kind)
        {
            On[(int)kind] = !On[(int)kind];
            Save();
        }

        public static void SetAll(bool on)
        {
            for (int i = 0; i < On.Length; i++) On[i] = on;
            Save();
        }

        public static void Load()
        {
            if (_loaded) return;
            // Set before the read, so a failed or missing file is not tried again. Later calls
            // keep the in-memory flags.
            _loaded = true;
            try
            {
                if (!File.Exists(FilePath)) return;
                foreach (var raw in File.ReadAllLines(FilePath))
                {
                    var line = raw.Trim();
                    int eq = line.IndexOf('=');
                    // Lines without '=' or with an empty key (eq == 0) are skipped.
                    if (eq <= 0) continue;
                    var key = line.Substring(0, eq).Trim();
                    var val = line.Substring(eq + 1).Trim();
                    // Unknown keys are ignored. Only "1" or "true" in any case counts as on, and
                    // any other value turns the kind off. With duplicate keys the last line wins.
                    for (int i = 0; i < Keys.Length; i++)
                        if (Keys[i] == key) On[i] = val == "1" || val.Equals("true", StringComparison.OrdinalIgnoreCase);
                }
            }
            catch (Exception ex)
            {
                Plugin.Log.LogWarning($"ChestFinder: não deu para ler {FilePath} (segue com tudo ligado): {ex.Message}");
            }
        }

        static void Save()
        {
            try
            {
                var dir = Path.GetDirectoryName(FilePath);
                if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
                var sb = new System.Text.StringBuilder();
                for (int i = 0; i < Keys.Length; i++)
                    sb.Append(Keys[i]).Append('=').Append(On[i] ? '1' : '0').Append('\n');
                // The full text goes to a sibling .tmp file first, so the real file is only
                // swapped in after the write has finished.
                var tmp = FilePath + ".tmp";
                File.WriteAllText(tmp, sb.ToString());
                if (!File.Exists(FilePath))
                {
                    File.Move(tmp, FilePath);
                    return;
                }
                // Replace needs an existing target, hence the Move above. If Replace throws, the
                // temp file is copied over the target and then deleted.
                try { File.Replace(tmp, FilePath, null); }
                catch (Exception) { File.Copy(tmp, FilePath, overwrite: true); File.Delete(tmp); }
            }
            catch (Exception ex)
            {
                Plugin.Log.LogWarning($"ChestFinder: não deu para gravar {FilePath}: {ex.Message}");
            }
        }
    }
}
