/*
 * Holds one class definition, given as a line of comma-separated KEY="value" pairs, plus its
 * attribute entries. The constructor parses the line and writes each pair into the public property
 * of the same name through reflection. getClassLine writes the fifteen properties back in a fixed
 * order, in the same KEY="value", form. AddEntry appends attributes, which resolvableAttributes
 * and getDefaultValueForAttribute then read.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Reflection;
using System.Text.RegularExpressions;

namespace TalbeNor.Radia.Server.RadDbUtil
{
    public class RDUClass
    {
        /// <summary>
        /// Keys missing from the parsed line keep these empty strings, and getClassLine writes them
        /// as "".
        /// </summary>
        private string 
            _FILE = "",
            _DOMAIN = "",
            _CLASS = "",
            _DATE = "",
            _DBTYPE = "",
            _OBJDM = "",
            _OBJECTID = "",
            _CTYPE = "",
            _DESC = "",
            _SEQSENS = "",
            _BDATE = "",
            _BOBJID = "",
            _ALIAS = "",
            _CLASST = "",
            _CLASSPRI = "";
        public List<RDUClassAttribute> attributes;

        private RDUClass()
        { attributes = new List<RDUClassAttribute>(); }


        public RDUClass(string xpcLine) : this()
        {
            parseClassLine(xpcLine);
        }
        public string FILE
        {
            get { return _FILE; }
            set { _FILE = value; }
        }

        public string DOMAIN
        {
            get { return _DOMAIN; }
            set { _DOMAIN = value; }
        }

        public string CLASS
        {
            get { return _CLASS; }
            set { _CLASS = value;
            }
        }

        public string DATE
        {
            get { return _DATE; }
            set { _DATE = value; }
        }

        public string DBTYPE
        {
            get { return _DBTYPE; }
            set { _DBTYPE = value;
            }
        }

        public string OBJDM
        {
            get { return _OBJDM; }
            set { _OBJDM = value; }
        }

        public string OBJECTID
        {
            get { return _OBJECTID; }
            set { _OBJECTID = value; }
        }

        public string CTYPE
        {
            get { return _CTYPE; }
            set { _CTYPE = value; }
        }

        public string DESC
        {
            get { return _DESC; }
            set { _DESC = value; }
        }

        public string SEQSENS
        {
            get { return _SEQSENS; }
            set { _SEQSENS = value;
            }
        }

        public string BDATE
        {
            get { return _BDATE; }
            set { _BDATE = value; }
        }

        public string BOBJID
        {
            get { return _BOBJID; }
            set { _BOBJID = value; }
        }

        public string ALIAS
        {
            get { return _ALIAS; }
            set { _ALIAS = value; }
        }

        public string CLASST
        {
            get { return _CLASST; }
            set { _CLASST = value; }
        }

        public string CLASSPRI
        {
            get { return _CLASSPRI; }
            set { _CLASSPRI = value; }
        }

        /// <summary>
        /// Returns, in stored order, the attributes whose TYPE is exactly "I", "R" or "C"; any
        /// other value, including lowercase letters, is left out.
        /// </summary>
        public List<RDUClassAttribute> resolvableAttributes
        {
            get
            {
                List<RDUClassAttribute> tmplist = new List<RDUClassAttribute>();
                foreach(RDUClassAttribute at in attributes)
                {
                    switch (at.TYPE)
                    {
                        case "I":
                            tmplist.Add(at);
                            break;
                        case "R":
                            tmplist.Add(at);
                            break;
                        case "C":
                            tmplist.Add(at);
                            break;
                    }
                }
                return tmplist;
            }
        }
        private void parseClassLine(string classLine)
        {
            // Each match is an optional leading comma, then the shortest text up to '=', then a
            // quoted value that ends at the next quote, so a value cannot contain a quote. For
            // CLASS="ABC",DESC="x y", the matches are CLASS="ABC" and ,DESC="x y".
            Regex xpcClassRx = new Regex(@"(?:^|,)(.*?="".*?"")", RegexOptions.Compiled);
            foreach (Match propertyMatch in xpcClassRx.Matches(classLine))
            {
                string propertyString = propertyMatch.Value.TrimStart(new char[] {','});
                if(propertyString.Length == 0)
                { continue; }
                var keyIndex = propertyString.IndexOf('=');
                // The key is the text before the first '=' with any quotes removed; the value is
                // the rest with its enclosing quotes removed.
                var key = propertyString.Substring(0, keyIndex).Trim(new char[] {'\"'} );
                var property = propertyString.Substring(keyIndex + 1).Trim(new char[] { '\"'});

                // GetProperty matches the key case-sensitively against public instance properties
                // only. A key that names no such property, for example a lowercase one, throws
                // NullReferenceException and stops the parse part-way.
                PropertyInfo classAttribute = this.GetType().GetProperty(key,
                                                BindingFlags.Instance
                                                | BindingFlags.Public
                                                );
                if (classAttribute == null)
                {
                    throw new NullReferenceException("Class does not contain Class Attribute " + key);
                }
                classAttribute.SetValue(this,
                                        property,
                                        null);
            }
        }

        public void AddEntry(string entryLine)
        {
            attributes.Add(new RDUClassAttribute(entryLine));
        }

        public string getDefaultValueForAttribute(string AttributeName)
        {
            foreach (RDUClassAttribute attr in attributes)
            {
                // Names are compared ignoring case and the first match wins; "" is returned when
                // no attribute matches.
                if (attr.NAME.Equals(AttributeName, StringComparison.OrdinalIgnoreCase))
                { return attr.DEFAULT; }
            }
            return "";
        }

        public string getClassLine()
        {
            // Every pair, including the last, ends in a comma, which the parser accepts. A line
            // built here parses back into the same values as long as no value contains a quote.
            StringBuilder ret = new StringBuilder();

            ret.AppendFormat("FILE=\"{0}\",", FILE);
            ret.AppendFormat("DOMAIN=\"{0}\",", DOMAIN);
            ret.AppendFormat("CLASS=\"{0}\",", CLASS);
            ret.AppendFormat("DATE=\"{0}\",", DATE);
            ret.AppendFormat("DBTYPE=\"{0}\",", DBTYPE);
            ret.AppendFormat("OBJDM=\"{0}\",", OBJDM);
            ret.AppendFormat("OBJECTID=\"{0}\",", OBJECTID);
            ret.AppendFormat("CTYPE=\"{0}\",", CTYPE);
            ret.AppendFormat("DESC=\"{0}\",", DESC);
            ret.AppendFormat("SEQSENS=\"{0}\",", SEQSENS);
            ret.AppendFormat("BDATE=\"{0}\",", BDATE);
            ret.AppendFormat("BOBJID=\"{0}\",", BOBJID);
            ret.AppendFormat("ALIAS=\"{0}\",", ALIAS);
            ret.AppendFormat("CLASST=\"{0}\",", CLASST);
            ret.AppendFormat("CLASSPRI=\"{0}\",", CLASSPRI);
            return ret.ToString();
        }
    }
}
