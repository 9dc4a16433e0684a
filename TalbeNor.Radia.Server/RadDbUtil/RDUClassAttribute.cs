/*
 * Turns one line of comma-separated KEY="value" pairs into string properties and writes them back
 * out. The constructor parses the line, assigning each pair through reflection to the public
 * instance property whose name equals the key. getAttributeLine rebuilds a line in a fixed key
 * order. COMMENT and DEFAULT are emitted only for entries numbered above 8.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace TalbeNor.Radia.Server.RadDbUtil
{
	/// <summary>
	/// Summary description for RDUClassAttribute.
	/// </summary>
	public class RDUClassAttribute
	{
		public RDUClassAttribute(string attributeLine)
		{
			parseAttributeLine(attributeLine);
		}

        #region Private Stuff

        #region private variables
        /// <summary>
        /// Defaults to "0000" so EntryIndex converts to 0 when a line has no ENTRY pair; the other
        /// fields default to empty strings.
        /// </summary>
        private string _ENTRY="0000";
        private string _NAME="";
        private string _SIZE="";
        private string _MFLAG="";
        private string _CFLAG="";
        private string _TYPE="";
        private string _COMMENT="";
        private string _DEFAULT="";
        #endregion

        private void parseAttributeLine(string line)
        {
            System.Reflection.PropertyInfo pi;
            // Each match is the start of the line or a comma, then lazy text up to the first ="
            // and the next quote. For NAME="X",SIZE="4" this yields NAME="X" and ,SIZE="4"; the
            // leading comma is trimmed below.
            Regex firstRegex = new Regex(@"(?:^|,)(.*?="".*?"")", RegexOptions.Compiled);
            MatchCollection matches = firstRegex.Matches(line);
            foreach(Match match in matches)
            {
                string keyValue = match.Value.TrimStart(new char[] {','});
                if(keyValue.Length>0)
                {
                    // Splits at the first '=' so a value that itself contains '=' stays whole;
                    // quotes are then trimmed from both ends of key and value.
                    int firstEQ = keyValue.IndexOf('=');
                    string key=keyValue.Substring(0,firstEQ).Trim(new char[] {'\"'});
                    string value=keyValue.Substring(firstEQ+1).Trim(new char[] {'\"'});
                    // The lookup is by exact, case-sensitive property name, so a key such as
                    // "Name" would not find NAME. An unknown key stops parsing with an exception,
                    // leaving earlier pairs already assigned.
                    pi = this.GetType().GetProperty(key, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
                    if (pi == null)
                    {
                        throw new NullReferenceException("Class does not contain Entry Attribute " + key);
                    }
                    // Assigns the raw string through the property's setter, so only string-typed
                    // properties with setters can receive parsed values.
                    pi.SetValue(this, value,null);
                 }
            }          

         }
        #endregion Private Stuff

        #region Public Stuff
        
        
        #region public properties
        public string ENTRY
        {
            get { return _ENTRY; }
            set { _ENTRY = value; }
        }
        public int EntryIndex
        {
            // Parses ENTRY as a decimal integer, e.g. "0012" gives 12; a non-numeric ENTRY throws
            // FormatException.
            get { return Convert.ToInt32(ENTRY); }
        }
        public string NAME
        {
            get { return _NAME; }
            set { _NAME = value; }
        }
        public string SIZE
        {
            get { return _SIZE; }
            set { _SIZE = value; }
        }
        public string MFLAG
        {
            get { return _MFLAG; }
            set { _MFLAG = value; }
        }
        public string CFLAG
        {
            get { return _CFLAG; }
            set { _CFLAG = value; }
        }
        public string TYPE
        {
            get { return _TYPE; }
            set { _TYPE = value; }
        }
        public string COMMENT
        {
            get { return _COMMENT; }
            set { _COMMENT = value; }
        }
        public string DEFAULT
        {
            get { return _DEFAULT; }
            set { _DEFAULT = value; }
        }
       


        #endregion

        #region public methods

        /// <summary>
        /// Every pair is followed by a comma, including the last one, e.g. ENTRY "0003" gives
        /// ENTRY="0003",NAME="...",...,TYPE="...", with the trailing comma. Values are written
        /// without escaping.
        /// </summary>
        public string getAttributeLine()
        {
            StringBuilder strBld = new StringBuilder();
            strBld.AppendFormat("ENTRY=\"{0}\",",ENTRY);
            strBld.AppendFormat("NAME=\"{0}\",",NAME);
            strBld.AppendFormat("SIZE=\"{0}\",",SIZE);
            strBld.AppendFormat("MFLAG=\"{0}\",",MFLAG);
            strBld.AppendFormat("CFLAG=\"{0}\",",CFLAG);
            strBld.AppendFormat("TYPE=\"{0}\",",TYPE);
            // The cut-off is strict: ENTRY "0008" omits COMMENT and DEFAULT, while "0009" appends
            // both.
            if(EntryIndex>8)
            {
                strBld.AppendFormat("COMMENT=\"{0}\",",COMMENT);
                strBld.AppendFormat("DEFAULT=\"{0}\",",DEFAULT);

            }
            return strBld.ToString();
        }

        #endregion

        #endregion
    }
}
