/*
 * Reads a server log whose lines start with an eight-character code beginning with NVD, a hh:mm:ss
 * time and a bracketed "<name /id>" source, and indexes line numbers by the dotted name and task
 * id. The constructor reads the first two lines and the tail to get the start date, start time and
 * end time. readLog, which the line and address queries call lazily, reads the file, can reformat
 * each line's bracket, and builds the index. Each indexed line is stored under its address with an
 * empty id and also under address and id. The message helpers scan one task's lines for the first
 * termination reason, connect message or intent.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Net;
using System;
using System.IO;
using System.Linq;

namespace TalbeNor.Radia.Server.LogFiles
{
    /// <summary>
    /// Key of address and task id. An empty procId marks the entry that collects all lines for that
    /// address.
    /// </summary>
    struct IndexKey
    {
        public readonly string ipAddress;
        public readonly string procId;
        public IndexKey(string ip, string id)
        {
            this.ipAddress = ip;
            this.procId = id;
        }
    }

    class IndexKeyEqualityComparer : IEqualityComparer<IndexKey>
    {
        public bool Equals(IndexKey x, IndexKey y)
        {
            if (x.procId.Equals(y.procId)
                && x.ipAddress.Equals(y.ipAddress))
            { return true; }
            else
            { return false; }
        }

        /// <summary>
        /// Hashes "ip/id", built from the same two fields Equals compares, so equal keys hash
        /// alike.
        /// </summary>
        public int GetHashCode(IndexKey x)
        {
            return (x.ipAddress + "/" + x.procId).GetHashCode();
        }
    }

    public class ServerLog
    {
        private string logStartDate,
                       logStartTime,
                       logEndTime;
        private string _logFile;
        private List<string> _fileContent;
        /// <summary>
        /// Line numbers for each key, built by _analyseLog through addToDict.
        /// </summary>
        private Dictionary<IndexKey, List<int>> _lineIndex;
        /// <summary>
        /// logRead becomes true once _readLogFile finishes, and every loader checks it, so the file
        /// is read and indexed once per instance.
        /// </summary>
        private bool logRead = false,
                     unclutter = false;

        private ServerLog()
        {
            _logFile = "";
            _fileContent = new List<string>();
            _lineIndex = new Dictionary<IndexKey, List<int>>(100,
                                                     new IndexKeyEqualityComparer());
        }

        /// <summary>
        /// A path that does not exist throws FileNotFoundException here, through _preReadFile.
        /// </summary>
        public ServerLog(string logFilePath) : this()
        {
            _logFile = logFilePath;
            _preReadFile();
        }

        public List<string> allLines
        {
            get
            {
                if (!logRead)
                { readLog(); }
                return _fileContent;
            }
        }
        public event ServerLogProgress reportProgress;

        public bool loaded
        {
            get { return logRead; }
        }
        public string startDate
        {
            get { return logStartDate; }
        }
        public string startDateTime
        {
            get { return string.Format("{0}T{1}", logStartDate, logStartTime); }
        }
        public string startTime
        {
            get { return logStartTime; }
        }
        public string endTime
        {
            get { return logEndTime; }
        }
        public string logFullPath
        {
            get { return _logFile; }
        }
        public string logName
        {
            get { return Path.GetFileName(_logFile); }
        }
        /// <summary>
        /// unclutter is applied only while lines are being read, so it has to be set before the
        /// first readLog or query; because logRead blocks later reads, changing it afterwards does
        /// not reformat lines already loaded.
        /// </summary>
        public bool unclutterLog
        {
            get { return unclutter; }
            set { unclutter = value; }
        }

        private void _preReadFile()
        {
            string firstLine = string.Empty,
                   secondLine = string.Empty,
                   lastLine = string.Empty;

            if (! (File.Exists(_logFile)))
            { throw new FileNotFoundException(_logFile); }

            using (FileStream fs = new FileStream(_logFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                using (StreamReader sr = new StreamReader(fs))
                {
                    // An empty or one-line log has no first or second line to match.
                    firstLine = sr.ReadLine() ?? string.Empty;
                    secondLine = sr.ReadLine() ?? string.Empty;
                    // Moves to the last 2048 bytes, or to the start when the file is shorter, and
                    // reads to the end; the final line read becomes lastLine.
                    sr.BaseStream.Seek(-Math.Min(2048, sr.BaseStream.Length), SeekOrigin.End);
                    while (!(sr.EndOfStream))
                    { lastLine = sr.ReadLine(); }
                }
            }

            // The time is the field that follows the eight-character code and one space; a line of
            // another shape leaves the time null.
            Match firstLinematch = Regex.Match(firstLine,
                                               @"NVD..... (..:..:..) <.*");
            if (firstLinematch.Success)
            { logStartTime = firstLinematch.Groups[1].Value; }

            Match lastMatch = Regex.Match(lastLine,
                                          @"NVD..... (..:..:..) <.*");
            if (lastMatch.Success)
            { logEndTime = lastMatch.Groups[1].Value; }

            // The start date comes from an "Activity Log Begins on" first line or a ZLOGSWCH
            // second line. When both match, the second line's date is kept, because it is applied
            // last.
            Match firstLineActivityMatch = Regex.Match(firstLine,
                                                       @"NVD9999I ..:..:.. <zlogmgr                                /.*?>   Activity Log Begins on (../../....) .*");
            Match secondLineActivityMatch = Regex.Match(secondLine,
                                                        @"NVD0201I ..:..:.. <zlogmgr                                /.*?>   -----------     --- ZLOGSWCH has occurred on date (../../....) at .*");
            if (firstLineActivityMatch.Success)
            {
                string[] tmp = firstLineActivityMatch.Groups[1].Value.Split('/');
                // The captured a/b/cccc is split on '/' and rebuilt as ccccab, an eight-character
                // string with no separators.
                logStartDate = string.Format("{0}{1}{2}", tmp[2], tmp[0], tmp[1]);
            }
            if (secondLineActivityMatch.Success)
            {
                string[] tmp = secondLineActivityMatch.Groups[1].Value.Split('/');
                logStartDate = string.Format("{0}{1}{2}", tmp[2], tmp[0], tmp[1]);
            }
        }

        private void _readLogFile()
        {
            long FileSize = 0;

            if (!File.Exists(_logFile))
            { throw new FileNotFoundException(_logFile); }

            if (reportProgress != null)
                reportProgress("reading logfile: " + _logFile, 0, 0);

            _fileContent.Clear();
            // The index is cleared together with the lines, so that old line numbers cannot point
            // into new content.
            _lineIndex.Clear();

            using (FileStream fs = new FileStream(_logFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                FileSize = fs.Length;
                using (StreamReader sr = new StreamReader(fs))
                {
                    while (!(sr.EndOfStream))
                    {
                        string Line = sr.ReadLine();
                        if (unclutter)
                        {
                            // Group 1 is the text before '<', group 2 the name up to a '/', and
                            // group 3 the text after it up to '>', which may not contain 'I'.
                            // Because of that rule, a name such as "TCP/IP Manager" keeps its own
                            // slash and the split happens at the later one. The bracket is rebuilt
                            // with the trimmed name left-aligned in 15 columns and the trimmed id
                            // right-aligned in 4, so "<abc   /12>" becomes "<abc            /
                            // 12>". Lines that do not match stay unchanged.
                            var nameclean = Regex.Match(Line,
                                             @"(.*?)<(.*?)/([^I]*?)>(.*)");
                            if (nameclean.Success)
                            {
                                Line = string.Format("{0}<{1,-15}/{2,4}>{3}",
                                           nameclean.Groups[1].Value,
                                           nameclean.Groups[2].Value.TrimEnd(),
                                           nameclean.Groups[3].Value.TrimEnd(),
                                           nameclean.Groups[4].Value
                                          );
                            }
                        }
                        _fileContent.Add(Line);
                        if (_fileContent.Count % 1000 == 0)
                        {
                            if (reportProgress != null)
                                reportProgress("reading logfile: " + _logFile, (int)fs.Position, (int)FileSize);
                        }
                    }
                }
            }
            if (reportProgress != null)
                reportProgress("finished reading logfile.", (int)FileSize, (int)FileSize);

            logRead = true;
        }

        /// <summary>
        /// Indexes the cached lines in one pass. A bracket name with at least three dots gives the
        /// address, without the spaces before '/', and the id after '/'. Otherwise, a TCP/IP
        /// Manager "Starting Task for &lt;x&gt;" line is indexed with x as the address and the id
        /// after the manager's slash as the task id. Other lines are not indexed.
        /// </summary>
        private void _analyseLog()
        {
            if (!logRead)
            { _readLogFile(); }

            if (reportProgress != null)
                reportProgress("Analysing logfile", 0, _fileContent.Count);

            _lineIndex.Clear();
            for (int i = 0; i < _fileContent.Count; i++)
            {
                string Line = _fileContent[i];

                Match LineMatch = Regex.Match(Line,
                    @"NVD..... ..:..:.. <(.*?\..*?\..*?\..*?) */(.*?)>");

                if (LineMatch.Success)
                {
                    addToDict(LineMatch.Groups[1].Value,
                              LineMatch.Groups[2].Value, i);
                }
                else
                {
                    LineMatch = Regex.Match(Line,
                        @"NVD0409I ..:..:.. <TCP/IP Manager *?/(.*?)>   System Task     --- Starting Task for <(.*?)>, active tasks <.*?>");
                    if (LineMatch.Success)
                    {
                        addToDict(LineMatch.Groups[2].Value,
                                  LineMatch.Groups[1].Value, i);
                    }
                }
                // Progress is raised on every 1000th line index, as that index against the line
                // count.
                if (i % 1000 == 0)
                {
                    if (reportProgress != null)
                        reportProgress("analysed " + i.ToString() + " from " + _fileContent.Count.ToString() + " lines.", i, _fileContent.Count);
                }
            }
            if (reportProgress != null)
                reportProgress("Finished analysing logfile", _fileContent.Count, _fileContent.Count);
        }

        /// <summary>
        /// Stores the line number under the address-wide key (ip, "") and under (ip, proc),
        /// creating each list on first use. getIps and getLinesByIpAddress read the address-wide
        /// key; the per-task queries read the other. If proc is empty, both keys are the same, and
        /// that one list gets the line number twice.
        /// </summary>
        private void addToDict(string ip, string proc, int value)
        {
            IndexKey newKey = new IndexKey(ip, proc);
            IndexKey AllServerKey = new IndexKey(ip, "");

            if(_lineIndex.ContainsKey(AllServerKey))
            {
                _lineIndex[AllServerKey].Add(value);
            }
            else
            {
                List<int> LocationList = new List<int>(10000);
                LocationList.Add(value);
                _lineIndex.Add(AllServerKey, LocationList);
            }

            if(_lineIndex.ContainsKey(newKey))
            {
                _lineIndex[newKey].Add(value);
            }
            else
            {
                List<int> LocationList = new List<int>(10000);
                LocationList.Add(value);
                _lineIndex.Add(newKey, LocationList);
            }
        }

        public void readLog()
        {
            if (!logRead)
            {
                _readLogFile();
                _analyseLog();
            }
        }

        /// <summary>
        /// Returns a <see cref="List<string>"/> object which contains all lines where an IP was found.
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <returns></returns>
        public List<string> getLinesByIpAddress(string ipAddress)
        {
            if (!logRead)
            { readLog(); }

            List<string> resultList = new List<string>();
            // Uses the address-wide key with an empty id. An address that was never indexed makes
            // the dictionary indexer throw KeyNotFoundException.
            IndexKey new_Key = new IndexKey(ipAddress, "");

            foreach (int i in _lineIndex[new_Key])
            { resultList.Add(_fileContent[i]); }

            return resultList;
        }

        /// <summary>
        /// Returns a <see cref="List<string>"/> object which contains all lines where an given index key was found.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public List<string> getLinesByIpAndId(string ipAddress, string procId)
        {
            if (! logRead)
            { readLog(); }

            List<string> resultList = new List<string>();
            // Looks up one task's key directly; a pair that was never indexed throws
            // KeyNotFoundException.
            IndexKey new_Key = new IndexKey(ipAddress, procId);

            foreach (int i in _lineIndex[new_Key])
            { resultList.Add(_fileContent[i]); }

            return resultList;
        }

        /// <summary>
        /// Returns a <see cref="List<string>"/> object which contains all IPs listed in the index dictionary.
        /// </summary>
        /// <returns></returns>
        public List<string> getIps()
        {
            if (! logRead)
            { readLog(); }

            List<string> resultList = new List<string>();

            // Only address-wide keys, those with an empty id, are listed, so each address appears
            // once without needing a set.
            foreach (IndexKey newKey in _lineIndex.Keys)
            {
                if (newKey.procId.Equals("") &&
                    !(newKey.ipAddress.Equals("")))
                {
                    resultList.Add(newKey.ipAddress);
                }
            }

            // Orders parsed addresses octet by octet, so .9 comes before .10 when the first three
            // octets match; a pair with a string that does not parse is compared as text.
            resultList.Sort(delegate(String x, String y)
            {
                IPAddress tpx = null;
                IPAddress tpy = null;

                try
                {
                    tpx = IPAddress.Parse(x);
                    tpy = IPAddress.Parse(y);
                }
                catch (Exception)
                {
                    return x.CompareTo(y);
                }
                byte[] b1 = tpx.GetAddressBytes();
                byte[] b2 = tpy.GetAddressBytes();

                if (b1[0] == b2[0])
                {
                    if (b1[1] == b2[1])
                    {
                        if (b1[2] == b2[2])
                        {

                            return b1[3].CompareTo(b2[3]);
                        }
                        else
                        {
                            return b1[2].CompareTo(b2[2]);
                        }
                    }
                    else
                    {
                        return b1[1].CompareTo(b2[1]);
                    }
                }
                else
                {
                    return b1[0].CompareTo(b2[0]);
                }

            });


            return resultList;
        }

        /// <summary>
        /// Returns a <see cref="List<string>"/> object which contains all SERVER/PROXIES/GATEWAY/NOTIFY listed in the index dictionary
        /// to a given ip adress.
        /// </summary>
        /// <returns></returns>
        public List<string> getProcIdsByIp(string ipAddress)
        {
            if (!logRead)
            { readLog(); }

            List<string> procIds = new List<string>();

            // Returns an "ip/id" string for every task key under this address; this is the form
            // the ByProcKey methods split apart. An unknown address gives an empty list.
            foreach (IndexKey newKey in _lineIndex.Keys)
            {
                if (newKey.ipAddress.Equals(ipAddress) &&
                    !(newKey.procId.Equals("")))
                {
                    procIds.Add(string.Format("{0}/{1}", newKey.ipAddress, newKey.procId));
                }
            }

            return procIds;
        }

        /// <summary>
        /// Uses the index as readLog left it and does not load the log itself. Before the log is
        /// read, or for an unknown pair, the lookup fails and "" is returned. Otherwise the task's
        /// lines are scanned in file order, and the first NVD2128I reason inside angle brackets is
        /// returned, or "Unknown" when there is none.
        /// </summary>
        public string getTerminationMessageFromLog(string ipAddress, string procID)
        {
            List<int> indices = null;

            try
            {
                indices = _lineIndex[new IndexKey(ipAddress, procID)];
            }
            catch (KeyNotFoundException)
            {
                return "";
            }
            foreach (int i in indices)
            {
                Match lineMatch = Regex.Match(_fileContent[i],
                    @"NVD2128I ..:..:.. <.*?>.*? --- Client Automation Agent Task Ended, reason <(.*?)>, active tasks <.*?>");
                if (lineMatch.Success)
                { return lineMatch.Groups[1].Value; }
            }
            return "Unknown";
        }

        public string getTerminationMessageFromLogByProcKey(string procKey)
        {
            // Splits an "ip/id" key from getProcIdsByIp: "a.b.c.d/12" gives ("a.b.c.d", "12"). A
            // key with no '/' or more than one '/' does not give exactly two parts, and "" is
            // returned.
            string[] tmp = procKey.Split('/');
            if (tmp.Length != 2)
            { return ""; }
            else
            { return getTerminationMessageFromLog(tmp[0], tmp[1]); }
        }


        public string getConnectMessageFromLog(string ipAddress, string procID)
        {
            List<int> indices = null;

            try
            {
                indices = _lineIndex[new IndexKey(ipAddress, procID)];
            }
            catch (KeyNotFoundException)
            {
                return "";
            }
            foreach (int i in indices)
            {
                // The greedy group takes the connect message up to the last '>' on the line. As
                // with the termination helper, "" means an unknown pair and "Unknown" means no
                // such line.
                Match lineMatch = Regex.Match(_fileContent[i],
                    @"NVD5376I ..:..:.. <.*?>   Radia Client    --- User: <.*?>  Connect message: <(.*)>");
                if (lineMatch.Success)
                { return lineMatch.Groups[1].Value; }
            }
            return "Unknown";
        }

        public string getConnectMessageFromLogByProcKey(string procKey)
        {
            string[] tmp = procKey.Split('/');
            if (tmp.Length != 2)
            { return ""; }
            else
            { return getConnectMessageFromLog(tmp[0], tmp[1]); }
        }

        public string getIntentFromLog(string ipAddress, string procID)
        {
            List<int> indices = null;

            try
            {
                indices = _lineIndex[new IndexKey(ipAddress, procID)];
            }
            catch (KeyNotFoundException)
            {
                return "";
            }
            foreach (int i in indices)
            {
                Match lineMatch = Regex.Match(_fileContent[i],
                    @"NVD9312I ..:..:.. <.*?>   Initializing    --- Task context and intent limits OK for context <.*?>, intent <(.*?)>");
                if (lineMatch.Success)
                { return lineMatch.Groups[1].Value; }
            }
            // "Incomplete" means the task's lines contain no NVD9312I intent line; "" means the
            // pair was never indexed.
            return "Incomplete";
        }

        public string getIntentFromLogByProcKey(string procKey)
        {
            string[] tmp = procKey.Split('/');
            if (tmp.Length != 2)
            { return ""; }
            else
            { return getIntentFromLog(tmp[0], tmp[1]); }
        }
    }
}
