/*
 * Checks the server log and radish log parsers, and the resource file reader, against small files
 * written to fresh temp folders. SampleLogs supplies the line sets. ServerLog and RadishLog index
 * those lines by address and task, and RCSResourceFile reads a hand-built header. Each asserted
 * value traces back to particular sample lines, so editing ServerLines or RadishLines shifts
 * several expectations at once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using TalbeNor.Radia.Server.LogFiles;
using TalbeNor.Radia.Server.RCSDB;
using Xunit;

namespace RadiaServerTool.Tests
{
    /// <summary>
    /// Writes small server and radish logs in the formats the parsers read.
    /// </summary>
    public static class SampleLogs
    {
        public static string NewFolder()
        {
            // A GUID in the name gives each test its own folder, so tests that reuse file names
            // never meet; the folders are left in place afterwards.
            string dir = Path.Combine(Path.GetTempPath(), "rst-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// The lines keep the log's fixed-width "&lt;source /task&gt;" field. They hold two zlogmgr
        /// lines, a TCP/IP Manager line and three client tasks: /12 with intent, connect message
        /// and end reason, /13 with intent and end reason, and /14 with neither. A REXX line comes
        /// last.
        /// </summary>
        public static string[] ServerLines =
        {
            "NVD9999I 09:59:00 <zlogmgr" + new string(' ', 32) + "/0>   Activity Log Begins on 03/14/2015 at 09:59",
            "NVD0201I 09:59:01 <zlogmgr" + new string(' ', 32) + "/0>   -----------     --- ZLOGSWCH has occurred on date 03/15/2015 at 09:59",
            "NVD0409I 10:00:00 <TCP/IP Manager      /12>   System Task     --- Starting Task for <10.0.0.10>, active tasks <1>",
            "NVD9312I 10:00:01 <10.0.0.10           /12>   Initializing    --- Task context and intent limits OK for context <RCS>, intent <Service Resolution>",
            "NVD5376I 10:00:02 <10.0.0.10           /12>   Radia Client    --- User: <bob>  Connect message: <hello <world>>",
            "NVD2128I 10:00:03 <10.0.0.10           /12>   Task Ended      --- Client Automation Agent Task Ended, reason <TIMEOUT>, active tasks <0>",
            "NVD9312I 10:00:04 <10.0.0.9            /13>   Initializing    --- Task context and intent limits OK for context <RCS>, intent <Object Resolution>",
            "NVD2128I 10:00:05 <10.0.0.9            /13>   Task Ended      --- Client Automation Agent Task Ended, reason <NORMAL_LOGOFF>, active tasks <0>",
            "NVD1000I 10:00:06 <10.0.0.2            /14>   Radia Client    --- --! failed request",
            "NVD8119I 10:00:07 <zlogmgr             /0>   --- REXX Method ended",
        };

        public static string[] RadishLines =
        {
            "20150314 10:00:00 RADISH(123): GET requesting http://h/q?a=1&ipaddress=10.0.0.20&b=2&dname=SOFTWARE&c=3&zuserid=bob&z=1",
            "20150314 10:00:01 RADISH(123): sent file",
            "20150314 10:00:02 RADISH(7): GET requesting http://h/q?a=1&ipaddress=10.0.0.3&b=2&dname=PATCH&c=3&zuserid=amy&z=1",
            "20150314 10:00:03 IPV6(9): ignored",
            "20150314 10:00:04 RADISH(123): done",
        };

        public static string Write(string dir, string name, string[] lines)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllLines(path, lines);
            return path;
        }
    }

    public class ServerLogTests
    {
        [Fact]
        public void ServerLog_IndexesAddressesTasksAndTheirMessages()
        {
            ServerLog log = new ServerLog(SampleLogs.Write(SampleLogs.NewFolder(), "nvdmr001.log", SampleLogs.ServerLines));
            // The start date is taken from the ZLOGSWCH line's 03/15/2015, not from the 03/14/2015
            // begin line. Start and end times come from the first and last lines.
            Assert.Equal("20150315", log.startDate);
            Assert.Equal("09:59:00", log.startTime);
            Assert.Equal("10:00:07", log.endTime);
            // Indexing is deferred: loaded stays false after construction and turns true on the
            // first getIps.
            Assert.False(log.loaded);

            Assert.Equal(new[] { "10.0.0.2", "10.0.0.9", "10.0.0.10" }, log.getIps());
            Assert.True(log.loaded);
            Assert.Equal(new[] { "10.0.0.10/12" }, log.getProcIdsByIp("10.0.0.10"));
            Assert.Equal(4, log.getLinesByIpAddress("10.0.0.10").Count);
            Assert.Equal(SampleLogs.ServerLines.Skip(2).Take(4), log.getLinesByIpAndId("10.0.0.10", "12"));
            Assert.Equal(SampleLogs.ServerLines.Length, log.allLines.Count);

            Assert.Equal("Service Resolution", log.getIntentFromLogByProcKey("10.0.0.10/12"));
            // The nested brackets survive, so the whole "hello <world>" comes back.
            Assert.Equal("hello <world>", log.getConnectMessageFromLogByProcKey("10.0.0.10/12"));
            Assert.Equal("TIMEOUT", log.getTerminationMessageFromLogByProcKey("10.0.0.10/12"));
            Assert.Equal("NORMAL_LOGOFF", log.getTerminationMessageFromLogByProcKey("10.0.0.9/13"));
            // Task 14 has no intent line and no end line, giving "Incomplete" and "Unknown". A key
            // for no known task, or one without a slash, gives an empty string.
            Assert.Equal("Incomplete", log.getIntentFromLogByProcKey("10.0.0.2/14"));
            Assert.Equal("Unknown", log.getTerminationMessageFromLogByProcKey("10.0.0.2/14"));
            Assert.Equal("", log.getIntentFromLogByProcKey("10.0.0.2/99"));
            Assert.Equal("", log.getIntentFromLogByProcKey("no-slash"));
        }

        [Fact]
        public void ServerLog_UnclutterAlignsTaskNamesAndKeepsTheIndex()
        {
            ServerLog log = new ServerLog(SampleLogs.Write(SampleLogs.NewFolder(), "nvdms001.log", SampleLogs.ServerLines));
            // The flag is set before readLog, which is where lines are rewritten and indexed.
            log.unclutterLog = true;
            List<string> reports = new List<string>();
            log.reportProgress += (message, position, count) => reports.Add(message);
            log.readLog();

            // With unclutterLog the source names are padded to a shared width and the task id is
            // right-aligned in four characters. So "12" becomes "  12" in the lines, the keys and
            // the lookups.
            Assert.StartsWith("NVD0409I 10:00:00 <TCP/IP Manager /  12>", log.allLines[2]);
            Assert.StartsWith("NVD9312I 10:00:01 <10.0.0.10      /  12>", log.allLines[3]);
            Assert.Equal(new[] { "10.0.0.10/  12" }, log.getProcIdsByIp("10.0.0.10"));
            Assert.Equal(4, log.getLinesByIpAndId("10.0.0.10", "  12").Count);
            // reportProgress passes message, position and count; the final message marks the end
            // of readLog.
            Assert.Equal("Finished analysing logfile", reports.Last());
        }

        [Fact]
        public void ServerLog_ErrorPaths()
        {
            // A missing file fails in the constructor, before any indexing.
            Assert.Throws<FileNotFoundException>(() => new ServerLog(Path.Combine(SampleLogs.NewFolder(), "none.log")));
            ServerLog log = new ServerLog(SampleLogs.Write(SampleLogs.NewFolder(), "nvdmr001.log", SampleLogs.ServerLines));
            // Unlike RadishLog, an unknown address, or an unknown task of a known address, throws
            // KeyNotFoundException instead of returning empty.
            Assert.Throws<KeyNotFoundException>(() => log.getLinesByIpAddress("192.0.2.1"));
            Assert.Throws<KeyNotFoundException>(() => log.getLinesByIpAndId("10.0.0.10", "99"));
            // An empty file gives no addresses, and a one-line file still yields that line's time
            // as the start time.
            Assert.Empty(new ServerLog(SampleLogs.Write(SampleLogs.NewFolder(), "nvdmr002.log", new string[0])).getIps());
            Assert.Equal("09:59:00", new ServerLog(SampleLogs.Write(SampleLogs.NewFolder(), "nvdmr003.log", SampleLogs.ServerLines.Take(1).ToArray())).startTime);
        }
    }

    public class RadishLogTests
    {
        [Fact]
        public void RadishLog_IndexesAddressesAndNodeNames()
        {
            RadishLog log = new RadishLog(SampleLogs.Write(SampleLogs.NewFolder(), "radish.log", SampleLogs.RadishLines));
            // The start date and time come from the first line and the end time from the last.
            Assert.Equal("20150314", log.startDate);
            Assert.Equal("10:00:00", log.startTime);
            Assert.Equal("10:00:04", log.endTime);

            Assert.Equal(new[] { "10.0.0.3", "10.0.0.20" }, log.getIps());
            // A node name joins the request's dname and its RADISH id, as in "SOFTWARE (123)".
            Assert.Equal(new[] { "SOFTWARE (123)" }, log.getProcIdsByIp("10.0.0.20"));
            // RadishLines[1] and RadishLines[4] carry no address, but they share RADISH(123) with
            // the request line, so they follow it; the RADISH(7) and IPV6 lines do not.
            Assert.Equal(new[] { SampleLogs.RadishLines[0], SampleLogs.RadishLines[1], SampleLogs.RadishLines[4] },
                         log.getLinesByIpAddress("10.0.0.20"));
            Assert.Equal(3, log.getLinesByIpAndNodeName("10.0.0.20", "SOFTWARE (123)").Count);
            // A node name belonging to another address, or an unknown address, gives an empty list
            // rather than an exception.
            Assert.Empty(log.getLinesByIpAndNodeName("10.0.0.20", "PATCH (7)"));
            Assert.Empty(log.getLinesByIpAddress("192.0.2.1"));

            // Repeating the request line at the end adds only that line, giving four lines with
            // none counted twice.
            string[] again = SampleLogs.RadishLines.Concat(SampleLogs.RadishLines.Take(1)).ToArray();
            log = new RadishLog(SampleLogs.Write(SampleLogs.NewFolder(), "radish.log", again));
            Assert.Equal(new[] { again[0], again[1], again[4], again[5] }, log.getLinesByIpAddress("10.0.0.20"));
        }
    }

    public class RCSResourceFileTests
    {
        [Fact]
        public void RCSResourceFile_CopiesThePayloadIntoTheProxyCacheDatedFromTheHeader()
        {
            string dir = SampleLogs.NewFolder();
            string path = Path.Combine(dir, "ABC1234567");
            // The header holds an 8-character date, an 8-character time, an 8-character class, a
            // 32-character padded instance and 4 more bytes, 60 bytes in all, followed by the
            // payload.
            string header = "2015031410:20:30" + "ZSERVICE" + "NOTEPAD".PadRight(32) + "    ";
            File.WriteAllBytes(path, Encoding.ASCII.GetBytes(header + "payload"));

            RCSResourceFile rcs = new RCSResourceFile(path);
            Assert.Equal("ZSERVICE", rcs.Classname);
            Assert.Equal("NOTEPAD", rcs.Instancename);
            // Filedate combines the header's date and time fields.
            Assert.Equal(new DateTime(2015, 3, 14, 10, 20, 30), rcs.Filedate);

            // The copy holds only the bytes after the header, and its last write time is set to
            // Filedate.
            string copy = rcs.saveInProxyBaseDir(Path.Combine(dir, "proxy"));
            Assert.Equal("payload", File.ReadAllText(copy));
            Assert.Equal(new DateTime(2015, 3, 14, 10, 20, 30), File.GetLastWriteTime(copy));
            // ABC1234567 is stored as 0000\0ABC1234.567: a leading 0, the first seven characters,
            // a dot and the last three.
            Assert.True(File.Exists(Path.Combine(dir, "proxy", "0000", "0ABC1234.567")));
        }

        [Fact]
        public void RCSResourceFile_RefusesMissingAndShortFiles()
        {
            string dir = SampleLogs.NewFolder();
            Assert.Throws<FileNotFoundException>(() => new RCSResourceFile(Path.Combine(dir, "none")));
            File.WriteAllText(Path.Combine(dir, "short"), "2015031410:20:30");
            // A 16-byte file holding only the date and time is refused with ArgumentException.
            Assert.Throws<ArgumentException>(() => new RCSResourceFile(Path.Combine(dir, "short")));
        }
    }
}
