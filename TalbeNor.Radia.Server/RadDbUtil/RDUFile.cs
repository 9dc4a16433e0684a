/*
 * Opens a database made of three files that share a base path: the .xpc class templates, the .xpi
 * instances (built from the .xpc object), and an optional .xpr resource file (built from the .xpi
 * object). Most public methods forward to one of these three objects. changeDomain and
 * saveToNewFile coordinate more than one of them. repairMsiAcpIdx rebuilds an index resource: it
 * gathers the FILE and MSI instances tied to an ACP instance and a package, writes them as a text
 * listing to a temporary file, and swaps that file in as the index instance's resource.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Ionic.Crc;

namespace TalbeNor.Radia.Server.RadDbUtil
{
	/// <summary>
	/// Radia Database Unwrap Tool CLass RDUFile
	/// </summary>
	public class RDUFile
	{

		#region Private Stuff
		/// <summary>
		/// Construction order matters: the .xpi reader needs the .xpc object and the .xpr reader
		/// needs the .xpi object. _xpr stays null when no .xpr file exists.
		/// </summary>
		private RDUXpc _xpc;
		private RDUXpi _xpi;
		private RDUXpr _xpr;

		private RDUFile()
		{
			_xpc=null;
			_xpi=null;
			_xpr=null;
		}

		#endregion 


		#region Public Stuff

		#region Constructors
		/// <summary>
		/// basePath is given without extension; ".xpc", ".xpi" and ".xpr" are appended to it.
		/// </summary>
		public RDUFile(string basePath ):this()
		{
			_xpc = new RDUXpc(basePath+".xpc");
			_xpi = new RDUXpi(_xpc, basePath+".xpi");
			if(File.Exists(basePath+".xpr"))
			{
				_xpr = new RDUXpr(_xpi, basePath+".xpr");
			}
		}
		#endregion

		#region properties
		public Dictionary<string,Dictionary<string,Dictionary<string,RDUInstance>>> Domains
		{
			get{return _xpi.DOMAINS;}
		}

		/// <summary>
		/// Returns the integer part of a decimal string: null or "" gives 0, "123.45" gives 123,
		/// "77" gives 77. A non-numeric part throws FormatException.
		/// </summary>
		private int getNumber(string numberString)
		{
			if(numberString==null) return 0;
			if(numberString.Length==0) return 0;
			string partToParse;
			if(numberString.Contains(".")) 
				partToParse =numberString.Split(new char[] {'.'})[0];
			else
				partToParse = numberString;

			return Convert.ToInt32(partToParse);
			
		}
		#endregion properties

        #region Domain/class/instace level

        #region get class
        public RDUClass[] getClassesForDomain(string searchDomain)
        {

            return _xpc.getClassesForDomain(searchDomain);        
        }

        public RDUClass getClassByDomainAndName(string Domain, string Name)
        {
            return _xpc.getClassByDomainAndName(Domain, Name);
        }
        #endregion

         #region get resource
        public RDUResource getResourceByObjectId(string objId)
        {
            return _xpr.getResourceByObjectId(objId);
        }
        #endregion

        #region get instance,s
        public RDUInstance getInstanceByObjectId(string sDomain, string sClass, string sObjectId)
        {
            return _xpi.getInstanceByDCO(sDomain,sClass,sObjectId);            
        }

        /// <summary>
        /// Paths containing '&amp;' or '*' return null here instead of being looked up. Wildcard
        /// paths go through getInstancesByWildcardFdci.
        /// </summary>
        public RDUInstance getInstanceByFdci(string FDCI)
		{
            if(FDCI.Contains("&")) return null;
            if (FDCI.Contains("*")) return null;
            return getInstanceByFdci(RDUInstance.getFdciParts(FDCI));
		}

        public RDUInstance getInstanceByFdci(string[] parts)
        {
           
            // Accepts only 3 or 4 dot-separated parts. With 4 parts the first is dropped, so
            // "P.D.C.I" and "D.C.I" both look up domain D, class C, instance I.
            if(parts.Length<3 || parts.Length>4)return null;
            string sDomain=string.Empty;
            string sClass=string.Empty;
            string sInstance=string.Empty;
            if(parts.Length==3)
            {
                sDomain=parts[0];
                sClass=parts[1];
                sInstance=parts[2];                
            }
            else
            {
                sDomain = parts[1];
                sClass=parts[2];
                sInstance=parts[3];
            }
            return _xpi.getInstanceByDCI(sDomain,sClass,sInstance);
            

        }


        public RDUInstance[] getInstancesByWildcardFdci(string wildcardFdci)
        {
            return _xpi.getInstancesByWildcardFdci(wildcardFdci);
        }

        #endregion

        #endregion

       
        #region change domain
        public void changeDomain(string oldDomain, string newDomain)
        {
           // Instances are renamed first, then the class helper structures are refreshed so class
           // lookups reflect the new domain.
           _xpi.changeDomain(oldDomain,newDomain);
           _xpc.updateHelperStructures();
        }

        #endregion change domain

        #region replace resource
        public void replaceResource(RDUResource oldResource, string newFilePath)
        {
            _xpr.replaceResource(oldResource,newFilePath);
        }
        #endregion


        #region saving
        public void saveToNewFile(string fileBaseName)
        {
            _xpc.saveToFile(fileBaseName + ".xpc");
            _xpi.saveToFile(fileBaseName+".xpi");
            // A database opened without an .xpr file is saved as .xpc and .xpi only.
            if(_xpr!=null)
                _xpr.saveToFile(fileBaseName+".xpr");
        }
        #endregion

        #region MSIPackage management
        public void repairMsiAcpIdx(RDUInstance idxInstance)
        {
            RDUInstance pkgInstance = null ;

            if(idxInstance==null) throw new NullReferenceException("repairMsiAcpIdx: idxInstance is null");
            // The package is found from the text before the first '_' of the index instance name:
            // for "PKG_IDX", "PKG" is passed with class PACKAGE and the index instance's domain to
            // getInstanceByDCO. A null result makes the next overload throw.
            if(!idxInstance.INSTANCE.Contains("_")) throw new ArgumentException("repairMsiAcpIdx: idxInstance does not contain _ : " + idxInstance.INSTANCE);
            string[] parts = idxInstance.INSTANCE.Split(new char[]{'_'});
            
            pkgInstance = _xpi.getInstanceByDCO(idxInstance.DOMAIN,"PACKAGE",parts[0]);
            repairMsiAcpIdx(idxInstance,pkgInstance);

        }
        public void repairMsiAcpIdx(RDUInstance idxInstance, RDUInstance pkgInstance)
        {
            RDUInstance acpInstance = null ;

            if(idxInstance==null) throw new NullReferenceException("repairMsiAcpIdx: idxInstance is null");
            if(pkgInstance==null) throw new NullReferenceException("repairMsiAcpIdx: pkgInstance is null");

            string acpDomain = pkgInstance.DOMAIN;
            string acpClass = pkgInstance.CLASS;
            // The ACP instance sits in the package's domain and class, with "_ACP" appended to the
            // package instance name, e.g. "PKG" gives "PKG_ACP".
            string acpInst = pkgInstance.INSTANCE + "_ACP";
            acpInstance = _xpi.getInstanceByDCI(acpDomain,acpClass,acpInst);
            repairMsiAcpIdx(idxInstance,pkgInstance,acpInstance);

        }

        public void repairMsiAcpIdx(RDUInstance idxInstance, RDUInstance pkgInstance, RDUInstance acpInstance)
        {
            if(idxInstance==null) throw new NullReferenceException("repairMsiAcpIdx: idxInstance is null");
            if(pkgInstance==null) throw new NullReferenceException("repairMsiAcpIdx: pkgInstance is null");
            if(acpInstance==null) throw new NullReferenceException("repairMsiAcpIdx: acpInstance is null");
            // FILE instances are matched against the ACP object id in the ACP domain, and MSI
            // instances against the package object id in the package domain. The two sets are then
            // concatenated, FILE instances first.
            RDUInstance[] acpFileInstances=_xpi.getInstancesByDCIContains(acpInstance.DOMAIN, "FILE", acpInstance.OBJECTID);
            RDUInstance[] msiInstances=_xpi.getInstancesByDCIContains(pkgInstance.DOMAIN, "MSI", pkgInstance.OBJECTID);
            RDUInstance[] msiacpidxFileInstancesRaw=acpFileInstances.Concat(msiInstances).ToArray();
            // Non-MSI instances are always kept. MSI instances whose ZRSCCFIL is msiacp.idx or
            // ends with .MST (in any letter case) are dropped, so the listing does not include the
            // index file itself.
            RDUInstance[] msiacpidxFileInstances=msiacpidxFileInstancesRaw
              .Where(inst => !inst.CLASS.Equals("MSI")
                     || (!inst.getAttributeByName("ZRSCCFIL")
                         .Equals("msiacp.idx", StringComparison.OrdinalIgnoreCase)
                      && !inst.getAttributeByName("ZRSCCFIL")
                         .EndsWith(".MST", StringComparison.OrdinalIgnoreCase))).ToArray();

            
            // GetTempFileName creates an empty file; File.Create below truncates and reuses it.
            string tempFilePath = System.IO.Path.GetTempFileName();
            
            using (FileStream sw = File.Create(tempFilePath))
            {
                using (StreamWriter writer = new StreamWriter(sw))
                {
                    writer.WriteLine("*-----------------------------------------------------------------------*");
                    writer.WriteLine("*                                                                       *");
                    writer.WriteLine("* ACP PackageID=({0}) created on {1}           *", acpInstance.OBJECTID, acpInstance.InstanceCreationString);
                    writer.WriteLine("* ACP PackageName [{0}] *", acpInstance.FDCIPath);
                    writer.WriteLine("*                                                                       *");
                    writer.WriteLine("*-----------------------------------------------------------------------*");
                    foreach (RDUInstance inst in msiacpidxFileInstances)
                    {
                        // Sizes go through getNumber, so a missing size attribute becomes 0 and a
                        // value like "512.0" becomes 512.
                        int zrscsize = getNumber(inst.getAttributeByName("ZRSCSIZE"));
                        int zcmpsize = getNumber(inst.getAttributeByName("ZCMPSIZE"));
                        // Instances without a linked resource get checksum 0, written as 00000000.
                        uint zreschecksum = 0;
                        if(inst.resourceInstance!=null)
                        {
                            zreschecksum = inst.resourceInstance.dataHeaderDataChecksum;
                        }
                        /* 
                         * {0:D11}	=		ZRSCSIZE
                         * {1:D11}	=		ZCMPSIZE
                         * {2}		=		ZRSCDATE
                         * {3}		=		ZRSCTIME
                         * {4}		=		CHECKSUM
                         * {5}		=		OID
                         * {6}		=		DOMAIN
                         * {7}		=		CLASS
                         * {8}		=		ZRSCCFIL 
                         * */
                        writer.WriteLine("{0:D11} {1:D11} {2} {3} {4:X8} {5} {6} {7} {8}",zrscsize,zcmpsize,inst.getAttributeByName("ZRSCDATE"),inst.getAttributeByName("ZRSCTIME"),zreschecksum,inst.OBJECTID,inst.DOMAIN,inst.CLASS,inst.getAttributeByName("ZRSCCFIL"));
                    }
                }
            }

            // The listing becomes the new content of the index instance's resource. The temporary
            // file is not removed here.
            replaceResource(idxInstance.resourceInstance,tempFilePath);

        }

        public bool isPartOfMsiPackage(RDUInstance checkInstance)
        {
            return _xpi.isPartOfMsiPackage(checkInstance);
        }
        public RDUInstance getMsiacpidxForInstance(RDUInstance checkInstance)
        {
            return _xpi.getMsiacpidxForInstance(checkInstance);
        }

        #endregion

        #region Modification

        #region delete
        public void deleteInstance(RDUInstance inst)
        {
            if(inst.resourceInstance!=null)
            {
                // The linked resource is removed from the .xpr before the instance is removed from
                // the .xpi.
                _xpr.deleteResource(inst.resourceInstance);
            }
            _xpi.deleteInstance(inst);
        }
        #endregion

        #region add
        public void addInstance(RDUInstance inst)
        {
            _xpi.addInstance(inst);
        }

        /// <summary>
        /// Registers the instance in the .xpi and its resource in the .xpr; the one-argument
        /// overload touches only the .xpi.
        /// </summary>
        public void addInstance(RDUInstance inst, RDUResource res)
        {
            _xpi.addInstance(inst);
            _xpr.addResource(res);
        }

        public string getNewObjectId()
        {
            return _xpi.getNewObjectId();
        }


        public RDUResource getNewResource(RDUInstance partnerInstance, string pathToFile)
        {
            // The new resource is tied to the currently opened .xpr file path and to its partner
            // instance, but it is not added; addInstance(inst, res) does that.
            return new RDUResource(_xpr.filePath,partnerInstance,pathToFile);
        }

        #endregion add
        #endregion modification

        #endregion		
	}
}
