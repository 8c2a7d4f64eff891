/*
 * Collects runtime and host facts for the startup log. ToString reflects over each public property
 * of the single instance and writes one tab-indented "name: value" line per property. It catches
 * errors per property, so one failing read does not stop the report. Every value is computed when
 * read, so the report shows the state at the moment ToString runs. Memory figures are
 * integer-divided by 1048576 to give whole mebibytes.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using Microsoft.VisualBasic.Devices;
using Microsoft.Win32;
using Tallerel.Utils;

namespace ExchangeBookingSyncService
{
    public class DeploymentEnvironment
    {
        /// <summary>
        /// The only instance; the private constructor stops others from being created.
        /// </summary>
        public static readonly DeploymentEnvironment Instance = new DeploymentEnvironment();

                public bool PerformanceCountersEnabled
        {
            get
            {
                // Read from the registry on every access. A missing key means disabled. A missing
                // value or a value of 0 means enabled, and any other integer means disabled.
                using (var regBase = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default))
                using (var perfProcKey = regBase.OpenSubKey(@"SYSTEM\CurrentControlSet\services\PerfProc\Performance"))
                {
                    if (perfProcKey == null) return false;

                    var value = perfProcKey.GetValue("Disable Performance Counters");

                    return value == null || (int)value == 0;
                }
            }
        }

                                        public Bitness OSBitness => Environment.Is64BitOperatingSystem ? Bitness.x64 : Bitness.x86;

                                                public Bitness ProcessBitness => Environment.Is64BitProcess ? Bitness.x64 : Bitness.x86;

                                                /// <summary>
                                                /// Shows the current value. After App's static
                                                /// constructor has run, this is Int32.MaxValue.
                                                /// </summary>
                                                public int DefaultServicePointConnectionLimit => ServicePointManager.DefaultConnectionLimit;

                                                                        public int MaxWorkerThreadCount
        {
            get
            {
                ThreadPool.GetMaxThreads(out var worker, out var _);
                return worker;
            }
        }

                                                                        public int MaxCompletionPortThreadCount
        {
            get
            {
                ThreadPool.GetMaxThreads(out var _, out var completionPort);
                return completionPort;
            }
        }

                    /// <summary>The number of available worker submissions in the thread pool.</summary>
        public int AvailableWorkerThreadCount
        {
            get
            {
                ThreadPool.GetAvailableThreads(out var worker, out var _);
                return worker;
            }
        }

                    /// <summary>The number of available completion port submissions in the thread pool.</summary>
        public int AvailableCompletionPortThreadCount
        {
            get
            {
                ThreadPool.GetAvailableThreads(out var _, out var completionPort);
                return completionPort;
            }
        }

                                /// <summary>
                                /// Derived from two separate thread-pool reads. Example: max 32767
                                /// and available 32760 give 7 active threads.
                                /// </summary>
                                public int ActiveWorkerThreadCount => MaxWorkerThreadCount - AvailableWorkerThreadCount;

                                        public int ActiveCompletionPortThreadCount => MaxCompletionPortThreadCount - AvailableCompletionPortThreadCount;

                                                                        public long MemoryWorkingSet
        {
            get
            {
                using (var process = Process.GetCurrentProcess())
                {
                    // Truncated to whole mebibytes; for example, 157286400 bytes gives 150.
                    return process.WorkingSet64 / 1048576;
                }
            }
        }

                                                public long MemoryPrivateWorkingSet
        {
            get
            {
                // Returns -1 when counters are disabled or the "Process" category is missing. The
                // counter instance is looked up by process name.
                if (PerformanceCountersEnabled)
                {
                    using (var process = Process.GetCurrentProcess())
                        if (PerformanceCounterCategory.Exists("Process"))
                        {
                            using (var counter = new PerformanceCounter("Process", "Working Set - Private", process.ProcessName))
                            {
                                return counter.RawValue / 1048576;
                            }
                        }
                }

                return -1;
            }
        }

                                                public long ManagedMemoryUsage => GC.GetTotalMemory(false) / 1048576;

                                                        /// <summary>
                                                        /// ComputerInfo returns an unsigned byte count, which
                                                        /// is cast to long before conversion to mebibytes.
                                                        /// </summary>
                                                        public long AvailablePhysicalMemory => (long)new ComputerInfo().AvailablePhysicalMemory / 1048576;

                                public long AvailableVirtualMemory => (long)new ComputerInfo().AvailableVirtualMemory / 1048576;

        private DeploymentEnvironment()
        {
        }

        public override string ToString()
        {
            var builder = new StringBuilder();

            builder.AppendLine();

            var properties = this.GetType().GetProperties();
            foreach (var property in properties)
            {
                string value;
                try
                {
                    // PropertyInfo.GetValue wraps getter exceptions in TargetInvocationException.
                    // The inner exception is used so the report shows the getter's own message.
                    value = Convert.ToString(property.GetValue(this));
                }
                catch (Exception ex)
                {
                    var realEx = ex.InnerException ?? ex;
                    value = "Error reading property: " + realEx.Message;
                }
                builder.AppendLine(string.Format("\t{0}: {1}", property.Name, value));
            }

            return builder.ToString();
        }
    }
}
