/*
 * Exposes the "data" folder under the application base directory. The static constructor creates
 * that folder and logs it on first use of the class.
 */
using System;
using Tallerel;
using Tallerel.IO;

namespace ExchangeBookingSyncService
{
    public static class Paths
    {
        public static string StoragePath => System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");

        static Paths()
        {
            var p = new DirectoryPath(StoragePath);
            if (!p.Exists)
            {
                p.Create();
                Log.Info(UncategorizedLogEvents.Uncategorized_815, "Created storage directory at: " + (string)p);
            }
        }
    }
}
