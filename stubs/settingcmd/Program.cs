// Stand-in for Brother's settingcmd.exe and, behind it, the Brother device. The device is a folder
// devices/<ip>/ beside this tool holding its admin password (file "password"), its Setting.json and
// its CA certificates (ca_certificate<id>.bin); no folder means the device is unreachable.
// Operations as BrotherService calls them (settingcmd <operation> --name "value" ...):
//   eula --agree | retrieve --ip --password --output | unpack --file --password --unpackdir
//   pack --packfiles <files> --password --output | apply --ip --password --file
// A package (.edpk) is a zip of the setting files. Exit codes are the tool's: 0 ok, 80005 wrong
// password, 80015 connection error, 80011 file not found, 70009 wrong parameter.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace settingcmd
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var options = new Dictionary<string, List<string>>();
            List<string> current = null;
            foreach (var arg in args.Skip(1))
            {
                if (arg.StartsWith("--"))
                {
                    options[arg.Substring(2)] = current = new List<string>();
                }
                else
                {
                    current?.Add(arg);
                }
            }

            string Option(string name) => options.TryGetValue(name, out var values) && values.Count > 0 ? values[0] : null;
            try
            {
                switch (args.FirstOrDefault())
                {
                    case "eula":
                        return options.ContainsKey("agree") ? 0 : 70001;
                    case "retrieve":
                        return WithDevice(Option("ip"), Option("password"), device =>
                        {
                            Directory.CreateDirectory(Path.GetDirectoryName(Option("output")));
                            File.Delete(Option("output"));
                            ZipFile.CreateFromDirectory(device, Option("output"));
                            using (var zip = ZipFile.Open(Option("output"), ZipArchiveMode.Update))
                            {
                                zip.GetEntry("password")?.Delete();
                            }
                        });
                    case "unpack":
                        if (!File.Exists(Option("file")))
                        {
                            return 80011;
                        }

                        ZipFile.ExtractToDirectory(Option("file"), Option("unpackdir"));
                        return 0;
                    case "pack":
                        File.Delete(Option("output"));
                        using (var zip = ZipFile.Open(Option("output"), ZipArchiveMode.Create))
                        {
                            foreach (var file in options["packfiles"])
                            {
                                zip.CreateEntryFromFile(file, Path.GetFileName(file));
                            }
                        }

                        return 0;
                    case "apply":
                        return WithDevice(Option("ip"), Option("password"), device => Apply(device, Option("file")));
                    default:
                        return 70009;
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                return 70009;
            }
        }

        private static int WithDevice(string ip, string password, Action<string> action)
        {
            string device = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "devices", ip ?? "");
            if (string.IsNullOrEmpty(ip) || !Directory.Exists(device))
            {
                return 80015;
            }

            if (File.ReadAllText(Path.Combine(device, "password")).Trim() != password)
            {
                return 80005;
            }

            action(device);
            return 0;
        }

        /// <summary>
        /// Takes the package's Setting.json; a certificate entry naming a packed file gets that file
        /// as ca_certificate&lt;id&gt;.bin, and one with an empty content_file is removed.
        /// </summary>
        private static void Apply(string device, string package)
        {
            using (var zip = ZipFile.OpenRead(package))
            {
                var settings = JObject.Parse(new StreamReader(zip.GetEntry("Setting.json").Open()).ReadToEnd());
                if (settings.SelectToken("settings.network.certificate.ca_certificate") is JArray certificates)
                {
                    for (int i = 0; i < certificates.Count; i++)
                    {
                        if (!(certificates[i] is JObject certificate))
                        {
                            continue;
                        }

                        string file = $"ca_certificate{(int)certificate["certificate_id"]}.bin";
                        string content = (string)certificate["content_file"];
                        var entry = string.IsNullOrEmpty(content) ? null : zip.GetEntry(content);
                        if (entry != null)
                        {
                            entry.ExtractToFile(Path.Combine(device, file), true);
                            certificate["content_file"] = file;
                        }
                        else if (string.IsNullOrEmpty(content))
                        {
                            File.Delete(Path.Combine(device, file));
                            certificates[i] = JValue.CreateNull();
                        }
                    }
                }

                File.WriteAllText(Path.Combine(device, "Setting.json"), settings.ToString());
            }
        }
    }
}
