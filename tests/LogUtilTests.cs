/*
 * Checks LogUtil's banners and level methods by capturing events in a log4net MemoryAppender. The
 * constructor calls Init, then attaches the appender to the root of the repository tied to
 * LogUtil's assembly with level All, so debug events are kept too. Dispose detaches it again,
 * since that repository outlives each test instance.
 */
using System;
using System.Linq;
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Repository.Hierarchy;
using WELLATRO.Logger;
using Xunit;

namespace WELLATRO.Tests
{
    public class LogUtilTests : IDisposable
    {
        private readonly MemoryAppender _appender = new MemoryAppender();
        private readonly Hierarchy _hierarchy;

        public LogUtilTests()
        {
            LogUtil.Init("LogUtilTests");
            _hierarchy = (Hierarchy)LogManager.GetRepository(typeof(LogUtil).Assembly);
            _hierarchy.Root.AddAppender(_appender);
            _hierarchy.Root.Level = Level.All;
            _hierarchy.Configured = true;
        }

        public void Dispose()
        {
            _hierarchy.Root.RemoveAppender(_appender);
        }

        private string[] Messages()
        {
            // Each event renders as its level, a space and its message, e.g. "INFO i1".
            return _appender.PopAllEvents().Select(e => e.Level + " " + e.RenderedMessage).ToArray();
        }

        [Fact]
        public void InitWritesTheStartBannerAndEachLevelReachesTheLog()
        {
            // Init is called a second time so that the banner it writes lands in the appender
            // attached by the constructor.
            LogUtil.Init("LogUtilTests");
            string[] banner = Messages();
            Assert.Contains("INFO Subject:   mileFen WELLATRO Log File", banner);
            Assert.Contains(banner, m => m.StartsWith("INFO BeginTime: "));

            var ex = new InvalidOperationException("boom");
            LogUtil.Log.Error("e1");
            LogUtil.Log.Error("e2", ex);
            LogUtil.Log.ErrorFormat("e{0}", 3);
            LogUtil.Log.Info("i1");
            LogUtil.Log.InfoFormat("i{0}", 2);
            LogUtil.Log.Debug("d1");
            LogUtil.Log.DebugFormat("d{0}", 2);
            LogUtil.Log.Warn("w1");
            LogUtil.Log.WarnFormat("w{0}", 2);
            LoggingEvent[] events = _appender.PopAllEvents();
            Assert.Equal(new[] { "ERROR e1", "ERROR e2", "ERROR e3", "INFO i1", "INFO i2", "DEBUG d1", "DEBUG d2", "WARN w1", "WARN w2" },
                events.Select(e => e.Level + " " + e.RenderedMessage));
            // The exception passed with e2 must travel on the event itself, not be folded into its
            // text.
            Assert.Same(ex, events[1].ExceptionObject);
            Assert.Equal("LogUtilTests", events[0].LoggerName);
        }

        [Fact]
        public void CloseWritesTheEndBanner()
        {
            LogUtil.Log.Close();
            string[] banner = Messages();
            // Close writes three events: a first line, the end time and a closing rule of equals
            // signs.
            Assert.Equal(3, banner.Length);
            Assert.StartsWith("INFO EndTime:   ", banner[1]);
            Assert.Equal("INFO ============================================================*", banner[2]);
        }
    }
}
