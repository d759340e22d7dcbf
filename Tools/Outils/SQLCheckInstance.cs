/*
 * Makes sure the LocalDB instance exists and is running by calling SqlLocalDB.exe: "info" first,
 * "create" only when info exits with a nonzero code, then "start" every time. Each call's output
 * is traced and its exit code returned, and any exception, such as the tool being absent, is
 * logged as a warning instead of being thrown.
 */
using System;
using System.Diagnostics;

namespace Tools.Outils
{
    /// <summary>
    /// Instance SQL Server LocalDB des programmes
    /// </summary>
    public static class SQLCheckInstance
    {
        public const string Instance = "localDBJudo";

        /// <summary>
        /// Crée l'instance si elle n'existe pas, puis la démarre (SqlLocalDB.exe) ; sans LocalDB, l'erreur est seulement journalisée
        /// </summary>
        public static void CheckInstanceSQL()
        {
            try
            {
                if (SqlLocalDB("info " + Instance) != 0)
                {
                    SqlLocalDB("create " + Instance);
                }
                SqlLocalDB("start " + Instance);
            }
            catch (Exception ex)
            {
                LogTools.Log(ex, LogTools.Level.WARN);
            }
        }

        private static int SqlLocalDB(string arguments)
        {
            ProcessStartInfo info = new ProcessStartInfo("SqlLocalDB.exe", arguments)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true
            };
            using (Process p = Process.Start(info))
            {
                // The output is read to the end before WaitForExit, so the child can't block on a
                // full redirected output pipe while this thread waits for it.
                LogTools.Trace("SqlLocalDB " + arguments + " : " + p.StandardOutput.ReadToEnd().Trim(), LogTools.Level.INFO);
                p.WaitForExit();
                return p.ExitCode;
            }
        }
    }
}
