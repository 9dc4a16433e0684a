/*
 * Reads a text log whose lines start with an eight-character date field and a hh:mm:ss time, and
 * indexes each line number by the process type and numeric id that follow. The constructor only
 * looks at the first line and the file's tail to get the start date, start time and end time. The
 * full read and the index are built lazily by readLog; every query, and allLines, calls it first
 * when the log is not yet loaded. Request lines also carry an address, a domain and a user id,
 * which are kept on the index key. The queries filter the keys by these values and return the
 * matching lines from the cached line list.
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
    /// Index key for one process. Only procType and procId take part in equality and hashing, so
    /// ipAddress, domain and userid are extra data carried on whichever copy of the key was stored
    /// in the dictionary first.
    /// </summary>
    struct RadishIndexKey
    {
        public readonly string procId;
        public readonly string procType;
        public string ipAddress;
        public string domain;
        public string userid;

        public string displayName
        {
            get { return string.Format("{0}({1})", procType, procId); }
        }
        /// <summary>
        /// Produces "domain (id)" with one space before the parenthesis; getLinesByIpAndNodeName
        /// compares against exactly this form and getProcIdsByIp returns it.
        /// </summary>
        public string nodeName
        {
            get { return string.Format("{0} ({1})", domain, procId); }
        }
        /// <summary>
        /// The address fields start as empty strings rather than null, so the Equals calls the
        /// queries make on them have a value to run on.
        /// </summary>
        public RadishIndexKey(string type, string id)
        {
            this.procId = id;
            this.procType = type;
            this.ipAddress = "";
            this.domain = "";
            this.userid = "";
        }
    }

    class RadishIndexKeyEqualityComparer : IEqualityComparer<RadishIndexKey>
    {
        public bool Equals(RadishIndexKey x, RadishIndexKey y)
        {
            if (x.procId.Equals(y.procId)
                && x.procType.Equals(y.procType))
            { return true; }
            else
            { return false; }
        }

        /// <summary>
        /// Hashes the "type(id)" text built from the same two fields Equals compares, so keys that
        /// are equal also share a hash.
        /// </summary>
        public int GetHashCode(RadishIndexKey x)
        {
            return (x.displayName).GetHashCode();
        }
    }

    public class RadishLog
    {
        private string _logFile;
        private readonly List<string> _fileContent;

        private string logStartDate,
                       logStartTime,
                       logEndTime;
        /// <summary>
        /// Set by _readLogFile and checked by every loader, so the file is read and indexed once
        /// per instance.
        /// </summary>
        private bool logRead = false;
        /// <summary>
        /// Maps each process key to the ascending line numbers in _fileContent that belong to it;
        /// filled by _analyseLog.
        /// </summary>
        private readonly Dictionary<RadishIndexKey, List<int>> _lineIndex;

        private RadishLog()
        {
            _logFile = "";
            _fileContent = new List<string>();
            _lineIndex = new Dictionary<RadishIndexKey, List<int>>(100,
                                                     new RadishIndexKeyEqualityComparer());
        }

        /// <summary>
        /// _preReadFile checks the path, so a missing file throws FileNotFoundException here, at
        /// construction.
        /// </summary>
        public RadishLog(string logFilePath) : this()
        {
            _logFile = logFilePath;
            _preReadFile();
        }

        /// <summary>
        /// The first access loads and indexes the whole file, which can raise progress events.
        /// </summary>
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
            // Joins date and time as "dateTtime"; if the first line did not match, both parts are
            // null and the result is just "T".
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

        private void _preReadFile()
        {
            string firstLine = string.Empty,
                   lastLine = string.Empty;

            if (! (File.Exists(_logFile)))
            { throw new FileNotFoundException(_logFile); }

            using (FileStream fs = new FileStream(_logFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                using (StreamReader sr = new StreamReader(fs))
                {
                    // An empty file has no first line, so the empty string is used and the
                    // start-field match below fails.
                    firstLine = sr.ReadLine() ?? string.Empty;
                    // Moves to the last 2048 bytes, or to the start when the file is shorter, and
                    // reads to the end; the last line read there becomes lastLine.
                    sr.BaseStream.Seek(-Math.Min(2048, sr.BaseStream.Length), SeekOrigin.End);
                    while (!(sr.EndOfStream))
                    { lastLine = sr.ReadLine(); }
                }
            }

            // Group 1 is the first eight characters and group 2 the hh:mm:ss field after one
            // space; a first line of another shape leaves the start fields null.
            Match firstLinematch = Regex.Match(firstLine,
                                               @"(........) (..:..:..) .*");
            if (firstLinematch.Success)
            {
                logStartTime = firstLinematch.Groups[2].Value;
                logStartDate = firstLinematch.Groups[1].Value;
            }

            Match lastMatch = Regex.Match(lastLine,
                                          @"(........) (..:..:..) .*");
            // The last line sets only the end time; the start date always comes from the first
            // line.
            if (lastMatch.Success)
            {
                logEndTime = lastMatch.Groups[2].Value;
            }
        }

        /// <summary>
        /// Loads every line into _fileContent. The file is opened with FileShare.ReadWrite so it
        /// can be read while another process still writes to it. Progress is raised every 1000
        /// lines as the byte position against the byte size taken at open.
        /// </summary>
        private void _readLogFile()
        {
            long FileSize = 0;

            if (!File.Exists(_logFile))
            { throw new FileNotFoundException(_logFile); }

            if (reportProgress != null)
                reportProgress("reading logfile: " + _logFile, 0, 0);

            // Clearing first means the lines are replaced, not appended to earlier content.
            _fileContent.Clear();

            using (FileStream fs = new FileStream(_logFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                FileSize = fs.Length;
                using (StreamReader sr = new StreamReader(fs))
                {
                    while (!(sr.EndOfStream))
                    {
                        string Line = sr.ReadLine();
                        _fileContent.Add(Line);
                        if (_fileContent.Count % 1000 == 0)
                        {
                            if (reportProgress != null)
                                reportProgress("reading logfile: " + _logFile, (int)fs.Position, (int)FileSize);
                        }
                    }
                }
            }
            logRead = true;

            if (reportProgress != null)
                reportProgress("finished reading logfile.", (int)FileSize, (int)FileSize);
        }

        /// <summary>
        /// Builds _lineIndex in one pass. A "requesting http" line with ipaddress, dname and
        /// zuserid query parameters goes under its type and id, together with those values. Any
        /// other line with the date, time and "type(id):" prefix goes under its type and id, except
        /// the types IPV6 and CHECKPWD. Lines that match neither pattern are not indexed.
        /// </summary>
        private void _analyseLog()
        {
            if (! logRead)
            { _readLogFile(); }

            if (reportProgress != null)
                reportProgress("Analysing logfile", 0, _fileContent.Count);

            _lineIndex.Clear();
            for (int i = 0; i < _fileContent.Count; i++)
            {
                string Line = _fileContent[i];

                Match LineMatch = Regex.Match(Line,
                    @"\d\d\d\d\d\d\d\d \d\d:\d\d:\d\d (.+?)\((\d+)\): .*? requesting http.*?&ipaddress=(.*?)&.*dname=(.*?)&.*?zuserid=(.*?)&");

                if (LineMatch.Success)
                {
                    RadishIndexKey newkey = new RadishIndexKey(LineMatch.Groups[1].Value, LineMatch.Groups[2].Value);
                    // A new key takes its address, domain and user id from this line. If the key
                    // already exists, from an earlier request line or from a plain line via
                    // addToDict, the stored values are kept and only the line number is added. A
                    // key first created by a plain line therefore keeps empty address fields.
                    if (!_lineIndex.ContainsKey(newkey))
                    {
                        newkey.ipAddress = LineMatch.Groups[3].Value;
                        newkey.domain = LineMatch.Groups[4].Value;
                        newkey.userid = LineMatch.Groups[5].Value;

                        List<int> LocationList = new List<int>(10000);
                        LocationList.Add(i);
                        _lineIndex.Add(newkey, LocationList);
                    }
                    else
                    { _lineIndex[newkey].Add(i); }

                }
                else
                {
                    LineMatch = Regex.Match(Line,
                        @"\d\d\d\d\d\d\d\d \d\d:\d\d:\d\d (.+?)\((\d+)\):");

                    if (LineMatch.Success)
                    {
                        string procType = LineMatch.Groups[1].Value;
                        if (!(procType == "IPV6" || procType == "CHECKPWD"))
                            addToDict(LineMatch.Groups[1].Value,
                                      LineMatch.Groups[2].Value, i);
                    }
                    // This progress check runs only on lines that did not match the request
                    // pattern, and fires on every 1000th line index.
                    if (i % 1000 == 0)
                        if (reportProgress != null)
                            reportProgress("analysed " + i.ToString() + " from " + _fileContent.Count.ToString() + " lines.", i, _fileContent.Count);
                }
            }
            if (reportProgress != null)
                reportProgress("Finished analysing logfile", _fileContent.Count, _fileContent.Count);
        }

        /// <summary>
        /// Adds the line number under a type-and-id key whose address fields are empty, and creates
        /// the list the first time that key is seen.
        /// </summary>
        private void addToDict(string type, string id, int value)
        {
            RadishIndexKey newKey = new RadishIndexKey(type, id);

            if (_lineIndex.ContainsKey(newKey))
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

        /// <summary>
        /// Reads and then indexes. Later calls do nothing, because _readLogFile has set logRead.
        /// </summary>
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

            // The address is not part of the key, so every key is scanned, and the lines of each
            // key whose stored address equals ipAddress exactly are appended, grouped by key. An
            // address that was never seen gives an empty list.
            foreach (RadishIndexKey newKey in _lineIndex.Keys)
            {
                if (newKey.ipAddress.Equals(ipAddress))
                {
                    foreach (int i in _lineIndex[newKey])
                    { resultList.Add(allLines[i]); }
                }
            }

            return resultList;
        }

        /// <summary>
        /// Returns a <see cref="List<string>"/> object which contains all lines where an IP and node_name was found.
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <returns></returns>
        public List<string> getLinesByIpAndNodeName(string ipAddress, string nodeName)
        {
            if (!logRead)
            { readLog(); }

            List<string> resultList = new List<string>();

            foreach (RadishIndexKey newKey in _lineIndex.Keys)
            {
                // Both the stored address and the "domain (id)" node name must match exactly.
                if (newKey.ipAddress.Equals(ipAddress) &&
                    newKey.nodeName.Equals(nodeName))
                {
                    foreach (int i in _lineIndex[newKey])
                    { resultList.Add(allLines[i]); }
                }
            }

            return resultList;
        }

        /// <summary>
        /// Returns a <see cref="List<string>"/> object which contains all IPs listed in the index dictionary.
        /// </summary>
        /// <returns></returns>
        public List<string> getIps()
        {
            if (!logRead)
            { readLog(); }

            HashSet<string> resultSet = new HashSet<string>();

            foreach (RadishIndexKey newKey in _lineIndex.Keys)
            {
                // Keys with an empty address, which were created only from plain lines, are
                // skipped; the HashSet removes an address that several processes share.
                if (!(newKey.ipAddress.Equals("")))
                {
                    resultSet.Add(newKey.ipAddress);
                }
            }

            List<string> resultList = resultSet.ToList<string>();
            // When both strings parse as addresses, they are ordered octet by octet. With the
            // first three octets equal, one ending in .9 sorts before one ending in .10, where a
            // string comparison would put .10 first. If either string fails to parse, that pair is
            // compared as plain strings.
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

            List<string> ids = new List<string>();

            foreach (RadishIndexKey newKey in _lineIndex.Keys)
            {
                // Collects the "domain (id)" node name of every key stored with this address; an
                // address never seen gives an empty list.
                if (newKey.ipAddress.Equals(ipAddress) &&
                    !(newKey.procId.Equals("")))
                {
                    ids.Add(newKey.nodeName);
                }
            }

            return ids;
        }
    }
}
