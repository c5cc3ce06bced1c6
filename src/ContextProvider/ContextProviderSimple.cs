using System;
using System.Collections;

namespace MelbeMex.Sys.ContextProvider
{
    /// <summary>
    /// Simple Context Manager that provides a simple Name-Value provider mapping.  When a name cannot be found in this provider, it will resolve any
    /// matching value in the next provider in the Context Providers provider chain.
    /// </summary>
    public class ContextProviderSimple : IContextProvider
    {
        /// <summary>
        /// Local values. The optional chained provider answers only lookups that miss here.
        /// </summary>
        private Hashtable _hashTable = null;
        private IContextProvider _provider = null;
        
        #region IContextProvider Members
        /// <summary>
        /// Event for cahnges to context
        /// </summary>
        public event ContextProviderChangedDelegate Change;
        

        public ContextProviderSimple(IContextProvider provider)
            : this()
        {
            _provider = provider;
        }

        ///<summary>
        /// Use the syncroot
        /// </summary>
        private readonly object _syncRoot = new object();
        ///<summary>
        /// Shared locking object usage
        ///</summary>
        public object SyncRoot
        {
            get { return _syncRoot; }
        }

        /// <summary>
        /// Constructs a singple context provider from the specifed hash table.
        /// </summary>
        /// <param name="hashTable"></param>
        public ContextProviderSimple(Hashtable hashTable)
        {
            // Uses the supplied table itself, so later changes to it are visible here.
            _hashTable = hashTable;
        }

        /// <summary>
        /// Standard constructor for the provider
        /// </summary>
        public ContextProviderSimple()
        {
            _hashTable = new Hashtable();
        }

        /// <summary>
        /// Gets the value of the context variable specified by the provider.
        /// </summary>
        public object this[string path]
        {
            get
            {
                Object result = _hashTable[path];
                // Falls back only when the local value is null, so storing null locally does not
                // hide the chained value.
                if ((result == null) && (_provider != null))
                {
                    result = _provider[path];
                }
                return (result);
            }
            
            set
            {
                _hashTable[path] = value;
            }
        }
        
        /// <summary>
        /// Determines if this context contains a named context variable.
        /// </summary>
        /// <param name="path">A context path name</param>
        /// <returns>True if the context exists, false otherwise</returns>
        public bool Contains(string path)
        {
            // Checks local keys only and never the chained provider.
            return (_hashTable.Contains(path));
        }
        
        /// <summary>
        /// Registers that a particular context variable has changed.
        /// </summary>
        /// <param name="path">The context path that changed</param>
        public void RegisterChange(string path)
        {
            if (Change != null)
            {
                // Setting a value through the indexer does not raise Change. Only this method
                // does.
                Change(this, path);
            }
        }
        #endregion
    }
}
