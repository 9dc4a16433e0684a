using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace TalbeNor.Radia.Server.RadDbUtil
{
    /// <summary>
    /// The instances file, one instance line per line, indexed domain, class, then instance name.
    /// </summary>
    public class RDUXpi
    {
        private Dictionary<string, Dictionary<string, Dictionary<string, RDUInstance>>> _domains;

        private RDUXpi()
        {
            _domains = new Dictionary<string, Dictionary<string, Dictionary<string, RDUInstance>>>();
        }

        /// <summary>
        /// A missing file throws FileNotFoundException.
        /// </summary>
        public RDUXpi(RDUXpc classTemplates, string pathToXpi) : this()
        {
            foreach (string line in File.ReadAllLines(pathToXpi))
            {
                if (line.Length > 0)
                    addInstance(new RDUInstance(classTemplates, this, line));
            }
        }

        public Dictionary<string, Dictionary<string, Dictionary<string, RDUInstance>>> DOMAINS
        {
            get { return _domains; }
        }

        private IEnumerable<RDUInstance> allInstances
        {
            get { return _domains.Values.SelectMany(c => c.Values).SelectMany(i => i.Values); }
        }

        private Dictionary<string, RDUInstance> getInstancesByDC(string sDomain, string sClass)
        {
            Dictionary<string, Dictionary<string, RDUInstance>> classes;
            Dictionary<string, RDUInstance> instances;
            if (_domains.TryGetValue(sDomain, out classes) && classes.TryGetValue(sClass, out instances))
                return instances;
            return new Dictionary<string, RDUInstance>();
        }

        /// <summary>
        /// Returns null when there is no such instance.
        /// </summary>
        public RDUInstance getInstanceByDCI(string sDomain, string sClass, string sInstance)
        {
            RDUInstance found;
            getInstancesByDC(sDomain, sClass).TryGetValue(sInstance, out found);
            return found;
        }

        /// <summary>
        /// Finds the instance by its ZOBJID; null when there is none.
        /// </summary>
        public RDUInstance getInstanceByDCO(string sDomain, string sClass, string sObjectId)
        {
            return getInstancesByDC(sDomain, sClass).Values.FirstOrDefault(inst => inst.OBJECTID.Equals(sObjectId));
        }

        public RDUInstance[] getInstancesByDCIContains(string sDomain, string sClass, string sContains)
        {
            return getInstancesByDC(sDomain, sClass).Values.Where(inst => inst.INSTANCE.Contains(sContains)).ToArray();
        }

        /// <summary>
        /// Three or four parts as in getInstanceByFdci; '*' in a part matches any run of
        /// characters. Any other count of parts gives no instances.
        /// </summary>
        public RDUInstance[] getInstancesByWildcardFdci(string wildcardFdci)
        {
            string[] parts = RDUInstance.getFdciParts(wildcardFdci);
            if (parts.Length < 3 || parts.Length > 4)
                return new RDUInstance[0];
            Regex[] rx = parts.Skip(parts.Length - 3)
                .Select(part => new Regex("^" + Regex.Escape(part).Replace(@"\*", ".*") + "$"))
                .ToArray();
            return allInstances.Where(inst => rx[0].IsMatch(inst.DOMAIN)
                                           && rx[1].IsMatch(inst.CLASS)
                                           && rx[2].IsMatch(inst.INSTANCE)).ToArray();
        }

        /// <summary>
        /// Each instance of the old domain takes the new one through its DOMAIN setter, which also
        /// changes its template, its resource and its connections.
        /// </summary>
        public void changeDomain(string oldDomain, string newDomain)
        {
            if (!_domains.ContainsKey(oldDomain))
                return;
            List<RDUInstance> moved = _domains[oldDomain].Values.SelectMany(i => i.Values).ToList();
            _domains.Remove(oldDomain);
            foreach (RDUInstance inst in moved)
            {
                inst.DOMAIN = newDomain;
                addInstance(inst);
            }
        }

        public void addInstance(RDUInstance inst)
        {
            if (!_domains.ContainsKey(inst.DOMAIN))
                _domains.Add(inst.DOMAIN, new Dictionary<string, Dictionary<string, RDUInstance>>());
            if (!_domains[inst.DOMAIN].ContainsKey(inst.CLASS))
                _domains[inst.DOMAIN].Add(inst.CLASS, new Dictionary<string, RDUInstance>());
            _domains[inst.DOMAIN][inst.CLASS].Add(inst.INSTANCE, inst);
        }

        public void deleteInstance(RDUInstance inst)
        {
            _domains[inst.DOMAIN][inst.CLASS].Remove(inst.INSTANCE);
        }

        /// <summary>
        /// An object id that no instance holds, twelve hex digits as the .xpr header is wide.
        /// </summary>
        public string getNewObjectId()
        {
            long candidate = DateTime.Now.Ticks;
            string newId;
            do
            {
                newId = string.Format("{0:X12}", candidate++ & 0xFFFFFFFFFFFF);
            } while (allInstances.Any(inst => inst.OBJECTID.Equals(newId)));
            return newId;
        }

        /// <summary>
        /// The part of the instance name before the first '_' is the object id of a PACKAGE
        /// instance of the same domain; an ACP package stands for the package of the same name
        /// without "_ACP". Returns that package's MSI instance for msiacp.idx, or null.
        /// </summary>
        public RDUInstance getMsiacpidxForInstance(RDUInstance checkInstance)
        {
            string packageObjectId = checkInstance.INSTANCE.Split(new char[] { '_' })[0];
            RDUInstance pkgInstance = getInstanceByDCO(checkInstance.DOMAIN, "PACKAGE", packageObjectId);
            if (pkgInstance != null && pkgInstance.INSTANCE.EndsWith("_ACP"))
                pkgInstance = getInstanceByDCI(pkgInstance.DOMAIN, pkgInstance.CLASS,
                                               pkgInstance.INSTANCE.Substring(0, pkgInstance.INSTANCE.Length - 4));
            if (pkgInstance == null)
                return null;
            return getInstancesByDCIContains(pkgInstance.DOMAIN, "MSI", pkgInstance.OBJECTID)
                .FirstOrDefault(inst => inst.getAttributeByName("ZRSCCFIL")
                                            .Equals("msiacp.idx", StringComparison.OrdinalIgnoreCase));
        }

        public bool isPartOfMsiPackage(RDUInstance checkInstance)
        {
            return getMsiacpidxForInstance(checkInstance) != null;
        }

        public void saveToFile(string fileName)
        {
            File.WriteAllLines(fileName, allInstances.Select(inst => inst.getInstanceLine()));
        }
    }
}
