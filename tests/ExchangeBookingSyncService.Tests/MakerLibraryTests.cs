using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using NLog;
using NLog.Config;
using NLog.Targets;
using SyreTor.Caching;
using Tallerel;
using Tallerel.Collections;
using Tallerel.IO;
using Tallerel.Processing;
using Tallerel.Serialization;
using Xunit;

namespace ExchangeBookingSyncService.Tests
{
    [CollectionDefinition("Process-wide state", DisableParallelization = true)]
    public class ProcessWideStateCollection
    {
    }

    public class MakerLibraryTests
    {
        [Fact]
        public void Retry_returns_the_first_success_and_rethrows_the_last_failure_after_all_attempts()
        {
            int calls = 0;
            Assert.Equal(3, Executor<int>.Retry(attempts: 3, action: () => ++calls < 3 ? throw new InvalidOperationException() : calls));

            calls = 0;
            var error = Assert.Throws<InvalidOperationException>(() => Executor<int>.Retry(3, () => throw new InvalidOperationException("attempt " + ++calls)));
            Assert.Equal("attempt 3", error.Message);
        }

        [Fact]
        public void PriorityQueue_hands_out_smallest_first_and_equal_items_in_arrival_order()
        {
            var queue = new PriorityQueue<Tuple<int, string>>();
            foreach (var item in new[] { Tuple.Create(5, "a"), Tuple.Create(1, "b"), Tuple.Create(5, "c"), Tuple.Create(3, "d") })
            {
                queue.Enqueue(item);
            }

            Assert.Equal("b", queue.Peek().Item2);
            Assert.Equal(new[] { "b", "d", "a", "c" }, Enumerable.Range(0, 4).Select(_ => queue.Dequeue().Item2));
        }

        [Fact]
        public void ProcessingQueue_raises_ProcessingFailed_with_the_item_and_goes_on()
        {
            var processed = new List<int>();
            var failed = new List<ProcessingFailedEventArgs<int>>();
            using (var done = new CountdownEvent(3))
            using (var queue = new DefaultProcessingQueue<int>(i =>
            {
                try
                {
                    if (i == 2) throw new ArgumentException("bad " + i);
                    lock (processed) processed.Add(i);
                }
                finally
                {
                    done.Signal();
                }
            }))
            {
                queue.ProcessingFailed += (sender, args) => { lock (failed) failed.Add(args); };
                queue.Enqueue(1);
                queue.Enqueue(2);
                queue.Enqueue(3);
                Assert.True(done.Wait(TimeSpan.FromSeconds(10)));
                SpinWait.SpinUntil(() => failed.Count == 1, TimeSpan.FromSeconds(10));
            }

            Assert.Equal(new[] { 1, 3 }, processed.OrderBy(i => i));
            Assert.Equal(2, Assert.Single(failed).Task);
            Assert.Equal("bad 2", failed[0].Exception.Message);
        }

        [Fact]
        public void DirectoryPath_copies_recursively_and_deletes_with_contents()
        {
            var root = new DirectoryPath(Path.Combine(Path.GetTempPath(), "maker-" + Guid.NewGuid().ToString("N")));
            try
            {
                var source = root.Combine("IdMap");
                source.Combine("sub").GetFile("b.dat").WriteAllText("B");
                source.GetFile("a.dat").WriteAllText("A");

                var backup = root.Combine("Backup_" + source.Name);
                source.CopyTo(backup);
                source.Delete();

                Assert.False(source.Exists);
                Assert.Equal("A", File.ReadAllText(Path.Combine((string)backup, "a.dat")));
                Assert.Equal("B", File.ReadAllText(Path.Combine(backup.Path, "sub", "b.dat")));
            }
            finally
            {
                Directory.Delete(root.Path, true);
            }
        }

        [Fact]
        public void Serializer_round_trips_nested_objects_with_utc_times()
        {
            var value = new Sample { Name = "x", At = new DateTime(2026, 3, 29, 1, 30, 0, DateTimeKind.Utc), Children = { new Sample { Name = "child" } } };

            var copy = Serializer.JsonDeserialize<Sample>(Serializer.JsonSerialize(value, JsonSerializationFormatting.Indented));

            Assert.Equal(value.At, copy.At);
            Assert.Equal(DateTimeKind.Utc, copy.At.Kind);
            Assert.Equal("child", Assert.Single(copy.Children).Name);
            Assert.Equal(value.ToJson(), copy.ToJson());
        }

        public class Sample
        {
            public string Name { get; set; }
            public DateTime At { get; set; }
            public List<Sample> Children { get; set; } = new List<Sample>();
        }
    }

    [Collection("Process-wide state")]
    public class MakerProcessWideTests
    {
        [Fact]
        public void Refresh_reloads_after_its_interval_on_RefreshValue_and_while_it_holds_no_value()
        {
            var now = new DateTime(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            var original = SystemTime.UtcNow;
            SystemTime.UtcNow = () => now;
            try
            {
                int loads = 0;
                var refresh = new Refresh<string>(() => "v" + ++loads, TimeSpan.FromMinutes(5));
                Assert.Equal("v1", refresh.Value);
                now = now.AddMinutes(4);
                Assert.Equal("v1", refresh.Value);
                now = now.AddMinutes(1);
                Assert.Equal("v2", refresh.Value);
                refresh.RefreshValue();
                Assert.Equal("v3", refresh.Value);

                int emptyLoads = 0;
                var empty = new Refresh<string>(() => ++emptyLoads < 3 ? null : "found", TimeSpan.FromMinutes(5));
                Assert.Null(empty.Value);
                Assert.Null(empty.Value);
                Assert.Equal("found", empty.Value);
                Assert.Equal("found", empty.Value);
                Assert.Equal(3, emptyLoads);
            }
            finally
            {
                SystemTime.UtcNow = original;
            }
        }

        [Fact]
        public void Log_passes_the_message_text_unchanged_to_NLog()
        {
            var target = new MemoryTarget { Layout = "${level}|${message}|${exception:format=Message}" };
            var previous = LogManager.Configuration;
            var config = new LoggingConfiguration();
            config.AddRuleForAllLevels(target);
            LogManager.Configuration = config;
            try
            {
                Log.Info((LogEventType)UncategorizedLogEvents.Uncategorized_816, "RUNNING|a@b.example|{0} braces", new { X = 1 });
                Log.Error(EwsLogEvents.GetIdMappingFailed, "failed", new { Y = 2 }, new InvalidOperationException("boom"));

                Assert.Equal(new[] { "Info|RUNNING|a@b.example|{0} braces|", "Error|failed|boom" }, target.Logs);
            }
            finally
            {
                LogManager.Configuration = previous;
            }
        }
    }
}
