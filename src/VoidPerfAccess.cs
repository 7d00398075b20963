/*
 * Resolves the SID in the first argument and a fixed group SID to account names, then runs net.exe
 * localgroup to add that account to the group. The outcome is written to the optional result file
 * and returned as exit code 0 or 1.
 */
using System;
using System.Diagnostics;
using System.Security.Principal;

// Adds a SID to the local "Performance Log Users" group.

internal static class VoidPerfAccess {
    private const string PerfLogUsersSid = "S-1-5-32-559";

    private static int Main(string[] args) {
        string resultFile = args.Length > 1 ? args[1] : null;
        try {
            // A missing argument or one not starting with S-1-5- falls to the catch like any other
            // error.
            if (args.Length < 1 || !args[0].StartsWith("S-1-5-")) {
                throw new Exception("usage: VoidPerfAccess.exe <userSid> <resultFile>");
            }

            string sid = args[0];
            NTAccount user = new SecurityIdentifier(sid).Translate(typeof(NTAccount)) as NTAccount;
            NTAccount group = new SecurityIdentifier(PerfLogUsersSid).Translate(typeof(NTAccount)) as NTAccount;
            // net.exe wants the bare group name, so DOMAIN\Name becomes Name.
            string groupName = group.Value.Contains("\\")
                ? group.Value.Substring(group.Value.IndexOf('\\') + 1)
                : group.Value;

            // A quote in either name would break the quoted command-line arguments.
            if (groupName.Contains("\"") || user.Value.Contains("\"")) {
                throw new Exception("invalid account name");
            }

            ProcessStartInfo psi = new ProcessStartInfo(
                "net.exe",
                "localgroup \"" + groupName + "\" \"" + user.Value + "\" /add");
            psi.UseShellExecute = false;
            psi.CreateNoWindow = true;
            psi.RedirectStandardOutput = true;
            psi.RedirectStandardError = true;

            using (Process process = Process.Start(psi)) {
                // The error text is kept for the 1378 check and for the thrown message.
                string error = process.StandardError.ReadToEnd();
                process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                // 1378 means the account is already a member, which is what we want.
                if (process.ExitCode != 0 && !error.Contains("1378")) {
                    throw new Exception(error.Trim());
                }
            }

            Write(resultFile, "ok");
            return 0;
        } catch (Exception ex) {
            Write(resultFile, "error: " + ex.Message);
            return 1;
        }
    }

    private static void Write(string file, string text) {
        if (string.IsNullOrEmpty(file)) return;
        // Write failures are swallowed, which leaves only the exit code.
        try { System.IO.File.WriteAllText(file, text); } catch { }
    }
}
