using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PASystemDetails
{
    //Runs the inventory scripts through Windows PowerShell and gathers their replies as one JSON document
    public class RunScripts
    {
        const string DriveScript = "Get-WmiObject Win32_DiskDrive | Select-Object Index, Status | ConvertTo-Json";
        const string CPUScript = "Get-WmiObject Win32_Processor | Select-Object Name, NumberOfCores, MaxClockSpeed, ProcessorId, DeviceID | ConvertTo-Json";
        const string AppScript = "Get-ItemProperty HKLM:\\Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\* | Select-Object DisplayName, DisplayVersion, InstallLocation, Publisher, InstallDate | ConvertTo-Json";

        /// <summary>
        /// The keys drives, cpus and apps each hold a list. A failing script throws, and then no
        /// JSON is returned.
        /// </summary>
        public string StartScripts()
        {
            Dictionary<string, object> result = new Dictionary<string, object>();
            result["drives"] = RunScript<DriveInfomation>(DriveScript);
            result["cpus"] = RunScript<CPUInfomation>(CPUScript);
            result["apps"] = RunScript<AppInventory>(AppScript);
            return JsonConvert.SerializeObject(result);
        }

        //Runs one script and reads its ConvertTo-Json reply (nothing, one object or an array) into a list
        static List<T> RunScript<T>(string script)
        {
            // The script is wrapped in double quotes, so it must not contain any itself.
            ProcessStartInfo info = new ProcessStartInfo("powershell", "-NoProfile -NonInteractive -Command \"" + script + "\"");
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.CreateNoWindow = true;
            string output;
            using (Process process = Process.Start(info))
            {
                // Output is read to the end before waiting, so a large reply cannot fill the pipe
                // and stall the child process.
                output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                    throw new Exception("powershell exited with code " + process.ExitCode + ": " + script);
            }
            List<T> list = new List<T>();
            // No output (no matching objects) deserializes to null and gives an empty list.
            JToken reply = JsonConvert.DeserializeObject<JToken>(output);
            if (reply == null)
                return list;
            foreach (JToken item in reply is JArray ? reply : new JArray(reply))
            {
                //WMI / registry names (NumberOfCores, DeviceID) to the record fields (number_of_cores, device_id)
                JObject fields = new JObject();
                // Every item must be a JSON object. A bare value would fail this cast.
                foreach (JProperty property in ((JObject)item).Properties())
                    fields[Regex.Replace(property.Name, "(?<=[a-z])(?=[A-Z])", "_").ToLowerInvariant()] = property.Value;
                list.Add(fields.ToObject<T>());
            }
            return list;
        }
    }
}
