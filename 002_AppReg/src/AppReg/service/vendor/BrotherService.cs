/*
 * Registers or removes an application entry on a Brother device by driving the external settingcmd
 * tool. RegisterApp and RemoveApp both call configure, which runs the tool steps in order: accept
 * the EULA, retrieve the settings package, unpack it, edit Setting.json and the CA certificate
 * list, repack the changed files, and apply the package to the device. Any failure stores a
 * message in the instance error field, which GetErrorMessage returns. The per-Uuid temporary
 * directory is deleted on every exit path.
 */
using AppReg.lib.Brother;
using AppReg.models;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace AppReg.service.vendor
{
    /// <summary>
    /// One instance keeps the last failure text, so each call's result should be read through
    /// GetErrorMessage right after that call returns false.
    /// </summary>
    public class BrotherService : IVendorService
    {
        private static ILog log = LogManager.GetLogger(typeof(BrotherService));

        private const string APP_ID_PREFIX = "xpressscan_";
        /// <summary>
        /// Only failure paths assign this field; a successful call leaves any earlier message in
        /// place.
        /// </summary>
        private string error = "";


        public string GetErrorMessage()
        {
            return error;
        }

        public bool RegisterApp(Device device, InstallData data)
        {
            return configure(true, device, data);
        }

        public bool RemoveApp(Device device, InstallData data)
        {
            return configure(false, device, data);
        }

        private bool configure(bool install, Device device, InstallData data)
        {
            // For example, an Id of 7 gives the menu identifier "xpressscan_7", which is how an
            // existing entry is found again later.
            string appId = APP_ID_PREFIX + data.Id;
            // With BaseUrl B, VendorUrl V, ModuleUrl M and Uuid U, this builds
            // "B/V/M/default/index?uuid=U".
            string appUrl = data.BaseUrl + "/" + data.VendorUrl + "/" + data.ModuleUrl + "/default/index?uuid=" + data.Uuid;
            string scDir = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Tools\\Brother\\SettingCommand");
            // Keying the temp folder by Uuid keeps separate requests' package files apart; the
            // finally block removes it.
            string tmpDir = Path.Combine(scDir, "temp", data.Uuid);

            try
            {
                // Returns before any tool call, so the device is never contacted without a
                // certificate.
                if (string.IsNullOrEmpty(data.Certificate))
                {
                    error = "Nie znaleziono certyfikatu";
                    return false;
                }

                Command cmd = new Command("eula")
                {
                    ToolPath = Path.Combine(scDir, "settingcmd.exe")
                };
                cmd.AddArgument("agree");
                cmd.Execute();

                // The retrieve step writes the device's current settings package here, and the
                // next step unpacks it.
                var outputFile = Path.Combine(tmpDir, "output.edpk");
                cmd.ChangeOperation("retrieve");
                cmd.AddArgument("ip", device.Address);
                cmd.AddArgument("password", data.Password);
                cmd.AddArgument("output", outputFile);
                cmd.Execute();

                string unpackDir = Path.Combine(tmpDir, "unpack");
                cmd.ChangeOperation("unpack");
                cmd.AddArgument("file", outputFile);
                cmd.AddArgument("password", data.Password);
                cmd.AddArgument("unpackdir", unpackDir);
                cmd.Execute();

                var settingsFile = Path.Combine(unpackDir, "Setting.json");
                // Deserializing into ExpandoObject turns JSON objects into dynamic objects and
                // arrays into List<object>, which the later casts rely on.
                dynamic settings = JsonConvert.DeserializeObject<ExpandoObject>(File.ReadAllText(settingsFile));
                // This collects the files given to the pack step. Setting.json is always included,
                // and cert.crt is added only when a certificate is written.
                List<string> changedFiles = new List<string>()
                {
                    settingsFile
                };

                // If any level of this path is missing, the null-conditional chain yields null and
                // the call fails, leaving the device unchanged.
                var appList = settings?.settings?.administrator?.solutions?.solutions_application_entry?.menu as List<object>;
                if (appList == null)
                {
                    error = "Nie znaleziono listy aplikacji";
                    return false;
                }

                // If the app is already present, install updates its name and URL in place.
                // Removal blanks all four fields, which frees the slot for a later install.
                int appIndex = appList.FindIndex(x => ((dynamic)x).application_id == appId);
                if (appIndex != -1)
                {
                    if (install)
                    {
                        settings.settings.administrator.solutions.solutions_application_entry.menu[appIndex].display_name = data.AppName;
                        settings.settings.administrator.solutions.solutions_application_entry.menu[appIndex].url = appUrl;
                    }
                    else
                    {
                        settings.settings.administrator.solutions.solutions_application_entry.menu[appIndex].application_id = "";
                        settings.settings.administrator.solutions.solutions_application_entry.menu[appIndex].display_name = "";
                        settings.settings.administrator.solutions.solutions_application_entry.menu[appIndex].url = "";
                        settings.settings.administrator.solutions.solutions_application_entry.menu[appIndex].argument = "";
                    }
                }
                else if (install)
                {
                    // An empty application_id marks a free slot. When a removal finds no matching
                    // entry, the menu is left as it is, but the certificate handling still runs.
                    appIndex = appList.FindIndex(x => ((dynamic)x).application_id == "");
                    if (appIndex != -1)
                    {
                        settings.settings.administrator.solutions.solutions_application_entry.menu[appIndex].application_id = appId;
                        settings.settings.administrator.solutions.solutions_application_entry.menu[appIndex].display_name = data.AppName;
                        settings.settings.administrator.solutions.solutions_application_entry.menu[appIndex].url = appUrl;
                        settings.settings.administrator.solutions.solutions_application_entry.menu[appIndex].argument = "";
                    }
                    else
                    {
                        error = "Brak wolnego miejsca na aplikację";
                        return false;
                    }
                }

                // zmiana listy certyfikatów
                settings.settings.administrator.solutions.solutions_enabled = true;

                // Holds the file name of the device's CA certificate that matches the app
                // certificate, or stays empty if none matches.
                var deviceCert = "";
                // X509Certificate.Equals compares issuer and serial number, so a matching device
                // certificate is recognised even though it is stored as a separate file.
                var appCert = new X509Certificate2(Encoding.ASCII.GetBytes(data.Certificate));
                foreach (var file in Directory.GetFiles(unpackDir, "ca_certificate*.bin"))
                {
                    var cert = new X509Certificate2(Encoding.ASCII.GetBytes(File.ReadAllText(file)));
                    if (appCert.Equals(cert))
                    {
                        deviceCert = Path.GetFileName(file);
                        break;
                    }
                }

                // The certificate list changes only when installing and the certificate is absent,
                // or removing and it is present. In every other case there is nothing to add or
                // drop.
                if ((install && string.IsNullOrEmpty(deviceCert)) || (!install && !string.IsNullOrEmpty(deviceCert)))
                {
                    var certList = settings?.settings?.network?.certificate?.ca_certificate as List<object>;

                    if (certList == null)
                    {
                        error = "Nie znaleziono listy certyfikatów";
                        return false;
                    }

                    if (install)
                    {
                        // Null entries are free slots. The id is the index plus one, so index 2
                        // gets certificate_id 3.
                        int certIndex = certList.FindIndex(x => x == null);
                        if (certIndex != -1)
                        {
                            // The content_file path is relative to the unpack folder, which is why
                            // cert.crt is also added to changedFiles.
                            File.WriteAllText(Path.Combine(unpackDir, "cert.crt"), data.Certificate);
                            changedFiles.Add(Path.Combine(unpackDir, "cert.crt"));

                            dynamic cert = new ExpandoObject();
                            cert.certificate_id = certIndex + 1;
                            cert.content_file = "cert.crt";

                            settings.settings.network.certificate.ca_certificate[certIndex] = cert;
                        }
                        else
                        {
                            error = "Brak wolnego miejsca na nowy certyfikat";
                            return false;
                        }
                    }
                    else
                    {
                        // Removal blanks only the content_file of the entry that names the matched
                        // file. If no entry names it, nothing changes.
                        int certIndex = certList.FindIndex(x => x != null && ((dynamic)x).content_file == deviceCert);
                        if (certIndex != -1)
                        {
                            settings.settings.network.certificate.ca_certificate[certIndex].content_file = "";
                        }
                    }
                }

                // Writes back the whole tree, including solutions_enabled, which is set to true on
                // removal as well.
                File.WriteAllText(settingsFile, JsonConvert.SerializeObject(settings));

                // modyfikacja pliku ustawień
                var apkFile = Path.Combine(tmpDir, "changed.edpk");
                // Only the files listed in changedFiles go into the new package, changed.edpk.
                cmd.ChangeOperation("pack");
                cmd.AddArgument("packfiles", changedFiles);
                cmd.AddArgument("password", data.Password);
                cmd.AddArgument("output", apkFile);
                cmd.Execute();

                // wysyłanie pliku ustawień na urządzenie
                cmd.ChangeOperation("apply");
                // The package is pushed to the same address the settings were retrieved from.
                cmd.AddArgument("ip", device.Address);
                cmd.AddArgument("password", data.Password);
                cmd.AddArgument("file", apkFile);
                cmd.Execute();

                return true;
            }
            catch (Exception e)
            {
                // Tool, file, JSON and certificate-parsing exceptions all end up here, and the
                // method then returns false.
                error = e.Message;
            }
            finally
            {
                try
                {
                    // Cleanup errors are swallowed so that they cannot replace the result or the
                    // error message. This cleanup also runs after the early returns.
                    Directory.Delete(tmpDir, true);
                }
                catch { }
            }
            return false;
        }
    }
}
