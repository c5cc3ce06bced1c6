using System;
using System.Collections;
using System.Reflection;

using log4net;

namespace MelbeMex.Sys.ContextProvider
{
    /// <summary>
    /// A standard context provider from a well known factory provider 
    /// </summary>
    public class ContextProviderStandard : IContextProviderRegistration, IContextProvider, IDisposable
    {
        #region ContextEntry
        /// <summary>
        /// Single Entry that deals with handling a string-object name value mapping
        /// </summary>
        protected class ContextEntry
        {
            private String _name;
            private object _value;

            /// <summary>
            /// Constructs a new ContextEntry
            /// </summary>
            /// <param name="name">The name of the Context Entry</param>
            /// <param name="value">The value of the Context Entry</param>
            public ContextEntry(String name, object value)
            {
                _name = name;
                _value = value;
            }

            /// <summary>
            /// Gets the name of the Context Entry
            /// </summary>
            public String Name
            {
                get { return (_name); }
            }

            /// <summary>
            /// Gets or sets the value of the Context Entry
            /// </summary>
            public object Value
            {
                get { return (_value); }
                set { _value = value; }
            }
        }
        #endregion

        private Hashtable _namedList;


        /// <summary>
        /// Snapshot copy, so callers can iterate it while registrations change.
        /// </summary>
        protected ContextEntry[] GetContextEntries()
        {
            ArrayList arr = new ArrayList(_namedList.Count);
            foreach (ContextEntry entry in _namedList.Values)
            {
                arr.Add(entry);
            }
            return ((ContextEntry[])arr.ToArray(typeof(ContextEntry)));
        }

        /// <summary>
        /// Constructs a new instance of a context provider that matches path names to registered context provider
        /// names.
        /// </summary>
        public ContextProviderStandard()
        {
            _namedList = new Hashtable();
        }

        #region private helpers for getting and setting context
        ///<summary>
        /// Private method to resolve the existence of context pat name
        ///</summary>
        private bool GetPathExists(object currentInstance, string path)
        {
            bool contextExists = false;
            // Check the contextExists at the current level
            // If we have a current instance, and it is an Context Provider, use that as the context ptovider
            if ((currentInstance != null) && (currentInstance is IContextProvider))
            {
                contextExists = ((IContextProvider)currentInstance).Contains(path);
            }
            else
            {
                // work out the name of the property we are dealing with at this level.
                int ptr = path.IndexOf('.');
                String match = path;
                if (ptr >= 0)
                {
                    match = path.Substring(0, ptr);
                    path = path.Substring(ptr + 1, path.Length - (ptr + 1));
                }
                else
                {
                    // An empty remaining path means this segment is the last one.
                    path = "";
                }

                // Null only at the top level, where lookup goes through the registered names.
                if (currentInstance == null)
                {
                    ContextEntry entry = (ContextEntry)_namedList[match];
                    if (entry != null)
                    {
                        if (path.Length > 0)
                        {
                            contextExists = entry.Value != null && GetPathExists(entry.Value, path);
                        }
                        else
                        {
                            contextExists = true;
                        }
                    }
                }
                else if (currentInstance is IDictionary)
                {
                    if (((IDictionary)currentInstance).Contains(match))
                    {
                        if (path.Length > 0)
                        {
                            object member = ((IDictionary)currentInstance)[match];
                            contextExists = member != null && GetPathExists(member, path);
                        }
                        else
                        {
                            contextExists = true;
                        }
                    }
                    else
                    {
                        contextExists = false;
                    }
                }
                else
                {
                    // Properties are tried before fields when both share a name.
                    Type type = currentInstance.GetType();
                    PropertyInfo property = type.GetProperty(match);
                    if (property != null)
                    {
                        if (path.Length > 0)
                        {
                            object member = property.GetValue(currentInstance, null);
                            contextExists = member != null && GetPathExists(member, path);
                        }
                        else
                        {
                            contextExists = true;
                        }

                    }
                    else
                    {
                        FieldInfo field = type.GetField(match);
                        if (field != null)
                        {
                            if (path.Length > 0)
                            {
                                object member = field.GetValue(currentInstance);
                                contextExists = member != null && GetPathExists(member, path);
                            }
                            else
                            {
                                contextExists = true;
                            }
                        }
                    }
                }
            }
            return (contextExists);
        }

        /// <summary>
        /// Private method to resolve context fro, path name.
        /// </summary>
        private object GetValueFromPath(object currentInstance, string path)
        {
            object value = null;
            // Check the register context provider list
            // If we have a current instance, and it is an Context Provider, use that as the context ptovider
            if ((currentInstance != null) && (currentInstance is IContextProvider))
            {
                value = ((IContextProvider)currentInstance)[path];
            }
            else
            {
                // work out the name of the property we are dealing with at this level.
                int ptr = path.IndexOf('.');
                String match = path;
                if (ptr >= 0)
                {
                    match = path.Substring(0, ptr);
                    path = path.Substring(ptr + 1, path.Length - (ptr + 1));
                }
                else
                {
                    path = "";
                }

                if (currentInstance == null)
                {
                    ContextEntry entry = (ContextEntry)_namedList[match];
                    if (entry != null)
                    {
                        if (path.Length > 0)
                        {
                            value = entry.Value == null ? null : GetValueFromPath(entry.Value, path);
                        }
                        else
                        {
                            value = ((ContextEntry)_namedList[match]).Value;
                        }
                    }
                }
                else if (currentInstance is IDictionary)
                {
                    if (((IDictionary)currentInstance).Contains(match))
                    {
                        if (path.Length > 0)
                        {
                            object member = ((IDictionary)currentInstance)[match];
                            value = member == null ? null : GetValueFromPath(member, path);
                        }
                        else
                        {
                            value = ((IDictionary)currentInstance)[match];
                        }
                    }
                    else
                    {
                        value = null;
                    }
                }
                else
                {
                    Type type = currentInstance.GetType();
                    PropertyInfo property = type.GetProperty(match);
                    if (property != null)
                    {
                        if (path.Length > 0)
                        {
                            object member = property.GetValue(currentInstance, null);
                            value = member == null ? null : GetValueFromPath(member, path);
                        }
                        else
                        {
                            value = property.GetValue(currentInstance, null);
                        }

                    }
                    else
                    {
                        FieldInfo field = type.GetField(match);
                        if (field != null)
                        {
                            if (path.Length > 0)
                            {
                                object member = field.GetValue(currentInstance);
                                value = member == null ? null : GetValueFromPath(member, path);
                            }
                            else
                            {
                                value = field.GetValue(currentInstance);
                            }
                        }
                    }
                }
            }
            return (value);
        }


        /// <summary>
        /// Same walk as GetValueFromPath. A missing or null intermediate segment makes the set do
        /// nothing, and no error is raised.
        /// </summary>
        private void SetValueFromPath(object currentInstance, string path, object value)
        {
            // Check the register context provider list
            // If we have a current instance, and it is an Context Provider, use that as the context ptovider
            if ((currentInstance != null) && (currentInstance is IContextProvider))
            {
                ((IContextProvider)currentInstance)[path] = value;
            }
            else
            {

                // work out the name of the property we are dealing with at this level.
                int ptr = path.IndexOf('.');
                String match = path;
                if (ptr >= 0)
                {
                    match = path.Substring(0, ptr);
                    path = path.Substring(ptr + 1, path.Length - (ptr + 1));
                }
                else
                {
                    path = "";
                }

                if (currentInstance == null)
                {
                    // The instance should be the Context Provider .. check here
                    ContextEntry entry = (ContextEntry)_namedList[match];
                    if (entry != null)
                    {
                        if (path.Length > 0)
                        {
                            if (entry.Value != null)
                            {
                                SetValueFromPath(entry.Value, path, value);
                            }
                            return;
                        }
                        else
                        {
                            entry.Value = value;
                            return;
                        }
                    }
                    else if (path.Length == 0)
                    {
                        Register(match, value);
                        return;
                    }

                }
                else if (currentInstance is IDictionary)
                {
                    if (((IDictionary)currentInstance).Contains(match))
                    {
                        if (path.Length > 0)
                        {
                            object member = ((IDictionary)currentInstance)[match];
                            if (member != null)
                            {
                                SetValueFromPath(member, path, value);
                            }
                            return;
                        }
                        else
                        {
                            ((IDictionary)currentInstance)[match] = value;
                            return;
                        }
                    }
                    else if (path.Length == 0)
                    {
                        ((IDictionary)currentInstance)[match] = value;
                        return;
                    }
                }
                else
                {
                    Type type = currentInstance.GetType();
                    PropertyInfo property = type.GetProperty(match);
                    if (property != null)
                    {
                        if (path.Length > 0)
                        {
                            object member = property.GetValue(currentInstance, null);
                            if (member != null)
                            {
                                SetValueFromPath(member, path, value);
                            }
                            return;
                        }
                        else
                        {
                            // Property values are converted to the property type with
                            // Convert.ChangeType, which needs IConvertible and throws on failure.
                            // Fields get no conversion.
                            value = Convert.ChangeType(value, property.PropertyType, null);
                            property.SetValue(currentInstance, value, null);
                            return;
                        }

                    }
                    else
                    {
                        FieldInfo field = type.GetField(match);
                        if (field != null)
                        {
                            if (path.Length > 0)
                            {
                                object member = field.GetValue(currentInstance);
                                if (member != null)
                                {
                                    SetValueFromPath(member, path, value);
                                }
                                return;
                            }
                            else
                            {
                                field.SetValue(currentInstance, value);
                                return;
                            }

                        }
                    }
                }
            }
        }
        #endregion
        ///<summary>
        /// Use the syncroot
        /// </summary>
        private readonly object _syncRoot = new object();
        /// <summary>
        /// Shared locking object usage
        /// </summary>
        public object SyncRoot
        {
            get { return _syncRoot; }
        }

        #region IContextProvider Members

        /// <summary>
        /// Gets or sets a value by context path name.
        /// </summary>
        public object this[string path]
        {
            // A top-level read resolves through the registered names via GetValueFromPath.
            get
            {
                return (GetValueFromPath(null, path));
            }
            set
            {
                SetValueFromPath(null, path, value);
            }
        }

        /// <summary>
        /// Determines if this or any of the supplied child contexts contains a named context variable.
        /// </summary>
        /// <param name="path">A context path name</param>
        /// <returns>True if the context exists, false otherwise</returns>
        public bool Contains(string path)
        {
            // Reports only whether the path resolves, not whether the value is non-null.
            return (GetPathExists(null, path));
        }

        /// <summary>
        /// Registers that a particular context variable has changed.
        /// </summary>
        /// <param name="path">The context path that changed</param>
        public void RegisterChange(string path)
        {
            if (Change != null)
            {
                Change(this, path);
            }
        }

        /// <summary>
        /// Event for cahnges to context
        /// </summary>
        public event ContextProviderChangedDelegate Change = null;

        #endregion

        #region IContextProviderRegistration Members

        /// <summary>
        /// Registers a context provider name with this instance of the standard provider
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public void Register(string name, object value)
        {
            // Re-registering a name replaces the value in the existing entry and keeps the entry
            // object.
            if (_namedList.Contains(name))
            {
                ((ContextEntry)_namedList[name]).Value = value;
            }
            else
            {
                _namedList.Add(name, new ContextEntry(name, value));
            }
        }

        /// <summary>
        /// Unregisters a context provider name.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public void UnRegister(string name, object value)
        {
            // The value argument is ignored. Only the name is used.
            if (_namedList.Contains(name))
            {
                _namedList.Remove(name);
            }
        }

        #endregion

        /// <summary>
        /// Tidies up the object
        /// </summary>
        public void Dispose()
        {
            // Disposes every registered value that implements IDisposable.
            foreach (ContextEntry entry in _namedList.Values)
            {
                IDisposable disposable = entry.Value as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }
            // Any later use of this provider throws NullReferenceException.
            _namedList = null;
        }
    }
}
