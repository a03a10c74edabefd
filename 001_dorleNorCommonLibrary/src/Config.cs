using System.IO;
using System.Xml.Serialization;

namespace dorleNor.Common.Library
{
    /// <summary>
    /// Konfiguracja biblioteki odczytywana z pliku XML leżącego obok biblioteki.
    /// Brak pliku oznacza konfigurację domyślną (bez logowania, bez podpisu przez Java i KIR).
    /// </summary>
    [XmlRoot("CommonLibraryKonfiguracja")]
    public class Config : ICommonLibraryKonfiguracja, IConfig
    {
        public const string FILE_NAME = "CommonLibraryKonfiguracja.xml";
        private static Config instance = null;
        private static readonly object objLock = new object();

        public bool? PodpisZUSPrzezJava { get; set; }

        public bool? PodpisKIR { get; set; }

        public CommonLibraryKonfiguracjaTrybDebug TrybDebug { get; set; }

        /// <summary>
        /// Adres usług Profilu Zaufanego zamiast adresów z kodu (brak - adresy z kodu).
        /// </summary>
        public string AdresUslugPZ { get; set; }

        /// <summary>
        /// Adres usług SimplySign zamiast adresów z kodu, z tą samą ścieżką (brak - adresy z kodu).
        /// </summary>
        public string AdresSimplySign { get; set; }

        public bool ZUSSignByJava => PodpisZUSPrzezJava == true;

        public bool SignWithKIR => PodpisKIR == true;

        public bool LogEnable => TrybDebug?.Aktywny == true;

        public string LogPath => TrybDebug?.Sciezka;

        public static Config Instance
        {
            get
            {
                lock (objLock)
                {
                    if (instance == null)
                    {
                        string path = Path.Combine(Path.GetDirectoryName(typeof(Config).Assembly.Location), FILE_NAME);
                        if (File.Exists(path))
                        {
                            using (var stream = File.OpenRead(path))
                            {
                                instance = (Config)new XmlSerializer(typeof(Config)).Deserialize(stream);
                            }
                        }
                        else
                        {
                            instance = new Config();
                        }
                    }

                    return instance;
                }
            }
        }
    }

    public class CommonLibraryKonfiguracjaTrybDebug : ICommonLibraryKonfiguracjaTrybDebug
    {
        public bool? Aktywny { get; set; }

        public string Sciezka { get; set; }
    }
}
