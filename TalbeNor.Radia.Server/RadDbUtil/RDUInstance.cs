/*
 * Holds one instance record parsed from a line of KEY="value" pairs. The pairs are kept in an
 * ordered list so getInstanceLine can write them back in the same order. After parsing, the class
 * template is looked up from the .xpc by the record's DOMAIN and CLASS. Setters only overwrite
 * keys that already exist. The size, checksum, date and rename helpers write fixed attribute keys.
 * Setting DOMAIN also updates the template and the linked resource, and rewrites connection values
 * that contain the old domain.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using System.Security.Cryptography;
using System.Linq;

using Ionic.Crc;

namespace TalbeNor.Radia.Server.RadDbUtil
{
	/// <summary>
	/// Summary description for RDUInstance.
	/// </summary>
	public class RDUInstance
	{
		#region Private Stuff

		#region private variables
        private RDUXpi _xpiFile;
		private string _instanceLine;
		private RDUXpc _templates;
		private RDUClass _classTemplate;
		private RDUResource _resourceInstance;
        /// <summary>
        /// Order is significant: Connections skips the first four entries by position, and
        /// getInstanceLine writes them in list order.
        /// </summary>
        public List<KeyValuePair<string, string>> attributes;

		private RDUInstance()
		{
		}

		#endregion private variables

		/// <summary>
		/// Matches keys exactly and case-sensitively and returns the first match; a missing key
		/// gives "", so the properties below never return null.
		/// </summary>
		private string getValueForKey(string Key)
		{
			foreach(KeyValuePair<string,string> kvp in this.attributes)
			{
				if(kvp.Key.Equals(Key)) return kvp.Value;
			}		
			return "";
		}

        private void parseInstanceLine(string line)
        {
			
			// The lookahead makes a value end only at a quote followed by a comma or the end of
			// the line. For A="x,y",B="z" this yields A="x,y" and ,B="z", so commas inside values
			// survive.
			Regex firstRegex = new Regex(@"(?:^|,)(.*?="".*?"")(?=$|,)", RegexOptions.Compiled);
            // The lazy name stops at the first =" and the greedy value runs to the last quote, so
            // a value may itself contain quotes.
            Regex secondRegex = new Regex(@"(.*?)=""(.*)""",RegexOptions.Compiled);

			this._classTemplate=null;
			
			MatchCollection unfilteredAttributes = firstRegex.Matches(line);
            
			this.attributes = new List<KeyValuePair<string, string>>(unfilteredAttributes.Count);

            for (int i = 0; i < unfilteredAttributes.Count; i++)
            {
                string nameValuePair = unfilteredAttributes[i].Value.TrimStart(new char[] { ',' });
                MatchCollection nameValueMatch = secondRegex.Matches(nameValuePair);
                KeyValuePair<string, string> theKVP = new KeyValuePair<string, string>(nameValueMatch[0].Groups[1].Value, nameValueMatch[0].Groups[2].Value);
                this.attributes.Insert(i, theKVP);
            }
			// Runs after the attribute list is filled because DOMAIN and CLASS are read from it.
			this._classTemplate=this._templates.getClassByDomainAndName(this.DOMAIN,this.CLASS);
			return;
		}

		/// <summary>
		/// Unlike getValueForKey, the comparison ignores case, and the stored key takes the
		/// caller's casing. An absent key is left absent: nothing is appended.
		/// </summary>
		private void setValueForKey(string key, string value)
		{
			for(int i=0; i < this.attributes.Count; i++)
			{
				if(this.attributes[i].Key.Equals(key,StringComparison.OrdinalIgnoreCase))
				{
					this.attributes[i]=new KeyValuePair<string, string>(key,value);
					return;
				}
			}
		}
		public RDUInstance(RDUXpc classTemplates,RDUXpi container, string instanceLine):this()
		{
			this._xpiFile=container;
			this._templates=classTemplates;
			this._instanceLine=instanceLine;
			this.parseInstanceLine(this._instanceLine);
		}
		/// <summary>
		/// Streams the whole array through a CRC-32 calculating stream in 1 KB reads, then takes
		/// the running CRC once the stream is exhausted.
		/// </summary>
		internal static uint getCrc32ValueFromByteArray(byte[] inArray)
		{
			uint crcRetVal=0;
            using (MemoryStream ms = new MemoryStream(inArray))
            {
			    using (CrcCalculatorStream crcStream = new CrcCalculatorStream(ms))
			    {
				    byte[] buffer = new byte[1024];
				    do{}while (crcStream.Read(buffer,0,buffer.Length)!=0);
				    crcRetVal=(uint)crcStream.Crc;
				    crcStream.Close();
				    ms.Close();
			    }
            }
			return crcRetVal;
		}
		// if connection contains domain, and domains are not the same,
		// change domain in connection
		private void changeConnections(string oldDomain, string newDomain)
		{
            for (int i = 0; i < attributes.Count; i++)
            {
                KeyValuePair<string, string> tempkvp = attributes[i];
				// Only attributes named in the template's resolvable attributes are touched.
				// Replace swaps every occurrence of the old text inside the value, e.g. old "D1",
				// new "D2" turns "D1.CLS.X" into "D2.CLS.X". This needs a non-null class template.
				foreach(RDUClassAttribute attr in this._classTemplate.resolvableAttributes)
				{
					if(tempkvp.Key.Equals(attr.NAME))
						if(tempkvp.Value.Contains(oldDomain))
						{
							attributes[i] = new KeyValuePair<string,string>(tempkvp.Key,tempkvp.Value.Replace(oldDomain,newDomain));
						}
				}
			}
		}

		#endregion Private Stuff

		#region Public Stuff

        #region public properties
        public bool hasResource
		{
			get{
					return(this._resourceInstance!=null);
				}
		}

		public RDUResource resourceInstance
		{
			get{
				return this._resourceInstance;
				}
		}

		public string FILE
		{
			get{
				return getValueForKey("FILE").Trim();
				}
		}

		public string DOMAIN
		{
			get
			{
				return getValueForKey("DOMAIN").Trim();
			}
			set
			{
				// The old value is read untrimmed, while the getter trims, so surrounding spaces
				// count as a difference in the comparison below.
				string oldDomain=getValueForKey("DOMAIN");
				if(this._classTemplate!=null)
					this._classTemplate.DOMAIN=value;
				if(this.resourceInstance!=null)
					this.resourceInstance.Domain=value;

				this.setValueForKey("DOMAIN",value);

				// Connections are rewritten only when the domain actually changes, after the
				// DOMAIN attribute itself has been set.
				if(!(oldDomain.Equals(value)))
					this.changeConnections(oldDomain,value);
			}
		}
		public string CLASS
		{
			get
			{
				return getValueForKey("CLASS").Trim();
			}
		}
		public string INSTANCE
		{
			get
			{
				return getValueForKey("INSTANCE").Trim();
			}
		}
		public string DCIPath
		{
			get
			{
				return DOMAIN + "." + CLASS + "." + INSTANCE;
			}
		}

        public string FDCIPath
        {
            get
            {
                return string.Format("{0}.{1}.{2}.{3}", "PRIMARY", this.DOMAIN, this.CLASS, this.INSTANCE);
            }
        }

        public string OBJECTID
		{
			get{
				return getValueForKey("ZOBJID").Trim();
				}
            // Limited to this assembly; like every setter here, it only changes an existing ZOBJID
            // entry.
            internal set
            {
                this.setValueForKey("ZOBJID", value);
            }
		}

        public RDUClass classTemplate
		{
			get{return this._classTemplate;}
		}

        public string[] Connections
		{
			get
			{



				List<string> retVal = new List<string>();

                // Starts at the fifth attribute by position. Empty, "_NULL_" and "_NONE_" values
                // are skipped, and the break means each attribute is added at most once,
                // untrimmed.
                for (int i = 4; i < this.attributes.Count; i++)
				{
                    KeyValuePair<string, string> tAttrKVP = this.attributes[i];
                    foreach (RDUClassAttribute tAttr in this._classTemplate.resolvableAttributes)
                    {
                        if (
                            tAttrKVP.Key.Equals(tAttr.NAME)
                            && tAttrKVP.Value.Trim().Length>0
                            && !tAttrKVP.Value.Trim().Equals("_NULL_")
                            && !tAttrKVP.Value.Trim().Equals("_NONE_")
                        )
                        {

                            retVal.Add(tAttrKVP.Value);
                            break;
                        }
                    }
				}
				return retVal.ToArray();

			}
		}

		public string InstanceCreationString
		{
			get
			{
				string sDate = getAttributeByName("ZOBJDATE");
				string sTime = getAttributeByName("ZOBJTIME");
				// ZOBJDATE is read as four, two and two characters joined by '/', then ZOBJTIME;
				// e.g. "YYYYMMDD" becomes "YYYY/MM/DD time". A date shorter than 8 characters
				// throws ArgumentOutOfRangeException.
				return string.Format("{0}/{1}/{2} {3}",sDate.Substring(0,4),sDate.Substring(4,2),sDate.Substring(6,2),sTime);
			}
		}
		
		#endregion public properties

		#region public methods
		public void setResInstance(RDUResource resInst)
		{
			this._resourceInstance=resInst;
		}
		public string getAttributeByName(string searchAttribute)
		{
			return getValueForKey(searchAttribute);
		}

		public void setAttributeByName(string searchAttribute, string setValue)
		{
			this.setValueForKey(searchAttribute,setValue);
		}
		
		public void setSizeValues(uint ZRSCSIZE, uint ZCMPSIZE)
		{
			this.setValueForKey("ZRSCSIZE",ZRSCSIZE.ToString());
			this.setValueForKey("ZCMPSIZE",ZCMPSIZE.ToString());
			// ZOBJRSIZ holds the compressed size as 8 uppercase hex digits, e.g. 4096 gives
			// "00001000".
			this.setValueForKey("ZOBJRSIZ",string.Format("{0:X8}",ZCMPSIZE));
			return;
		}

		public void setMd5Value(string MD5Sum)
		{
			this.setValueForKey("ZRSCSIG",MD5Sum);
			this.setValueForKey("SIGTYPE","MD5");
		}

		public void setCrcValue(uint crcValue)
		{
			this.setValueForKey("ZOBJRCRC",string.Format("{0:X8}", crcValue));
		}

		/// <summary>
		/// Joins the pairs in list order as KEY="value" and drops the trailing comma. Values are
		/// not escaped.
		/// </summary>
		public string getInstanceLine()
		{
			StringBuilder hlpStrBld = new StringBuilder();
			foreach(KeyValuePair<string,string> kvp in this.attributes)
			{
				hlpStrBld.AppendFormat("{0}=\"{1}\",",kvp.Key,kvp.Value);
			}
			return (hlpStrBld.ToString().TrimEnd(new char[] {','}));
		}

		public void domainChangeForConnections(string oldDomain, string newDomain)
		{
			this.changeConnections(oldDomain,newDomain);
		}

		public RDUInstance cloneInstance()
		{
            // Re-parses the line given at construction, not the current attributes, so later edits
            // are not carried over. The clone gets no resource link, and its ZOBJID and INSTANCE
            // are blanked.
            RDUInstance newInst = new RDUInstance(this._templates, this._xpiFile, this._instanceLine);
			newInst.setValueForKey("ZOBJID","");
			newInst.setValueForKey("INSTANCE","");
			return newInst;

		}

		public void renameInstanceByCrcValue(string packageOID, string crcSourceAttribute)
		{
			// A missing source attribute hashes the empty string. The new name is the package id,
			// '_' and the CRC as 8 uppercase hex digits.
			byte[] sourceValue = Encoding.UTF8.GetBytes(getValueForKey(crcSourceAttribute));
			uint crcValue=getCrc32ValueFromByteArray(sourceValue);

			string newName = string.Format("{0}_{1:X8}",packageOID,crcValue);
			this.setValueForKey("INSTANCE",newName);
		}

		public void setResourceDateTime(DateTime dateTime)
		{
			// Writes the date as yyyyMMdd and the time as 24-hour HH:mm:ss.
			string dateString = dateTime.ToString("yyyyMMdd");
			string timeString = dateTime.ToString("HH:mm:ss");
			setResourceDateTime(dateString,timeString);
		}

		public void setResourceDateTime(string DateString, string TimeString)
		{
			setValueForKey("ZRSCDATE",DateString);
			setValueForKey("ZRSCTIME",TimeString);
		}

        /// <summary>
        /// Expands a connection to four parts: 3 parts get a PRIMARY prefix, 2 parts also take the
        /// instance's domain, and 1 part takes its domain and class. For example, "C2.I2" on an
        /// instance in domain D gives PRIMARY.D.C2.I2. Four or more parts are returned unchanged.
        /// </summary>
        public static string getFdciPathFromConnection(RDUInstance inst, string conString)
        {
            string[] parts = getFdciParts(conString);
            if (parts.Length == 4) return conString;
            if (parts.Length == 3) return string.Format("{0}.{1}.{2}.{3}", "PRIMARY", parts[0], parts[1], parts[2]);
            if (parts.Length == 2) return string.Format("{0}.{1}.{2}.{3}", "PRIMARY", inst.DOMAIN, parts[0], parts[1]);
            if (parts.Length == 1) return string.Format("{0}.{1}.{2}.{3}", "PRIMARY", inst.DOMAIN, inst.CLASS, parts[0]);
            return conString;

        }

        public static string[] getFdciParts(string conString)
        {
            return conString.Split(new char[] { '.' });
        }

        #endregion public methods

        #endregion public stuff
    }
}
