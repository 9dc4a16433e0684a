using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace TalbeNor.Radia.Server.RadDbUtil
{
    /// <summary>
    /// The class templates file: a FILE= line starts a class, and the ENTRY= lines after it are
    /// that class's attributes.
    /// </summary>
    public class RDUXpc
    {
        private List<RDUClass> _classes;
        private Dictionary<string, Dictionary<string, RDUClass>> _domains;

        private RDUXpc()
        {
            _classes = new List<RDUClass>();
            _domains = new Dictionary<string, Dictionary<string, RDUClass>>();
        }

        /// <summary>
        /// A missing file throws FileNotFoundException.
        /// </summary>
        public RDUXpc(string pathToXpc) : this()
        {
            RDUClass current = null;
            foreach (string line in File.ReadAllLines(pathToXpc))
            {
                if (line.StartsWith("FILE="))
                {
                    current = new RDUClass(line);
                    _classes.Add(current);
                }
                else if (line.StartsWith("ENTRY="))
                {
                    current.AddEntry(line);
                }
            }
            updateHelperStructures();
        }

        public RDUClass[] getClassesForDomain(string searchDomain)
        {
            if (!_domains.ContainsKey(searchDomain))
                return new RDUClass[0];
            return _domains[searchDomain].Values.ToArray();
        }

        /// <summary>
        /// Returns null when the domain has no class of that name.
        /// </summary>
        public RDUClass getClassByDomainAndName(string Domain, string Name)
        {
            Dictionary<string, RDUClass> classes;
            RDUClass found;
            if (_domains.TryGetValue(Domain, out classes) && classes.TryGetValue(Name, out found))
                return found;
            return null;
        }

        /// <summary>
        /// Rebuilds the domain and name look-ups from the templates' current DOMAIN and CLASS.
        /// </summary>
        public void updateHelperStructures()
        {
            _domains.Clear();
            foreach (RDUClass cls in _classes)
            {
                string domain = cls.DOMAIN.Trim();
                if (!_domains.ContainsKey(domain))
                    _domains.Add(domain, new Dictionary<string, RDUClass>());
                _domains[domain][cls.CLASS.Trim()] = cls;
            }
        }

        public void saveToFile(string fileName)
        {
            using (StreamWriter writer = new StreamWriter(fileName))
            {
                foreach (RDUClass cls in _classes)
                {
                    writer.WriteLine(cls.getClassLine());
                    foreach (RDUClassAttribute attr in cls.attributes)
                        writer.WriteLine(attr.getAttributeLine());
                }
            }
        }
    }
}
