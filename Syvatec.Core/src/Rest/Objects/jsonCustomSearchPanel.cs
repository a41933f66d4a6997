/*
 * Models custom search panels. A container holds an array of panels. Each panel holds user and
 * user-group lists and an array of search property definitions. Panels and properties are copied
 * through copy constructors exposed by ICloneable.Clone. Every property setter raises
 * PropertyChanged so bound UI stays in step. Disposal cascades from the container to each panel,
 * and from each panel to its users, groups and properties.
 */
using MvvmCross.UI;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using Syvatec.Core.Kernel;
using Syvatec.Core.Rest.Interfaces;
using Syvatec.Core.ViewModels;

namespace Syvatec.Core.Rest.Objects
{
    public class jsonCustomSearchPanels : IDisposable, IRestData
    {
        #region Local Variables
        bool disposed;
        #endregion

        #region IRestData
        public jsonCustomSearchPanel[] records { get; set; }
        /// <summary>
        /// Kept out of serialization, so it is never filled from JSON.
        /// </summary>
        [JsonIgnore]
        public string _class { get; set; }
        #endregion

        #region DisposeClass

        /// <summary>
        /// The disposing flag is not consulted, so each panel is disposed whether this runs from
        /// Dispose or from the finalizer. The array is then dropped.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (records != null)
                    foreach (var panel in records)
                        panel.Dispose();

                records = null;
                _class = null;

                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        #region IRestData
        /// <summary>
        /// Both IRestData conversions throw NotImplementedException.
        /// </summary>
        public T ToValue<T>()
        {
            throw new NotImplementedException();
        }

        public T[] ToArray<T>()
        {
            throw new NotImplementedException();
        }
        #endregion

        #region DisposeClass

        /// <summary>
        /// Runs only if Dispose was never called, because Dispose suppresses finalization.
        /// </summary>
        ~jsonCustomSearchPanels()
        {
            Dispose(false);
        }
        #endregion
    }


    public class jsonCustomSearchPanel : IDisposable, ICloneable
    {
        #region Local Variables
        bool disposed;
        #endregion

        public string id { get; set; }
        public string classname { get; set; }
        public string description { get; set; }
        public string customfilter { get; set; }

        public DynamicObject[] users { get; set; }
        public DynamicObject[] usergroups { get; set; }
        public jsonSearchPanelProperty[] properties { get; set; }

        /// <summary>
        /// Computed on every read and not serialized. A panel whose id is non-empty gets RGB
        /// 245,132,36. A panel with a null or empty id gets black (0,0,0).
        /// </summary>
        [JsonIgnore]
        public MvxColor TextColor
        {
            get
            {
                if (!string.IsNullOrEmpty(id))
                    return new MvxColor(245, 132, 36);
                return new MvxColor(0, 0, 0);
            }
        }
        /// <summary>
        /// Not serialized. It exists only as in-memory state that callers set and read.
        /// </summary>
        [JsonIgnore]
        public bool UpdateOnClose { get; set; }

        public jsonCustomSearchPanel() { }
        /// <summary>
        /// Strings are copied by reference, which is harmless since they are immutable. Each array
        /// goes through krnlHelper.CloneArray and is cast back to its element type. A null source
        /// array becomes an empty array, so a copy never holds null lists.
        /// </summary>
        public jsonCustomSearchPanel(jsonCustomSearchPanel other)
        {
            this.id = other.id;
            this.classname = other.classname;
            this.description = other.description;
            this.customfilter = other.customfilter;
            this.users = other.users != null ? (DynamicObject[]) krnlHelper.CloneArray(other.users) : new DynamicObject[0];
            this.usergroups = other.usergroups != null ? (DynamicObject[])krnlHelper.CloneArray(other.usergroups) : new DynamicObject[0];
            this.properties = other.properties != null ? (jsonSearchPanelProperty[])krnlHelper.CloneArray(other.properties) : new jsonSearchPanelProperty[0];
        }

        #region DisposeClass

        /// <summary>
        /// As in the container, disposal does not depend on the disposing flag. Each user, group
        /// and property is disposed, and then its array is nulled.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (users != null)
                    foreach (var user in users)
                        user.Dispose();

                users = null;

                if (usergroups != null)
                    foreach (var group in usergroups)
                        group.Dispose();

                usergroups = null;

                if (properties != null)
                    foreach (var property in properties)
                        property.Dispose();

                properties = null;

                id = null;
                description = null;
                customfilter = null;

                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Returns object, so callers must cast the result back to jsonSearchPanelProperty's parent
        /// type jsonCustomSearchPanel.
        /// </summary>
        public object Clone() { return new jsonCustomSearchPanel(this); }

        ~jsonCustomSearchPanel()
        {
            Dispose(false);
        }
        #endregion
    }

    /// <summary>
    /// One search field definition. Each setter stores its value and then raises PropertyChanged
    /// named after the JSON property, even when the value is unchanged.
    /// </summary>
    public class jsonSearchPanelProperty : IDisposable, ICloneable, INotifyPropertyChanged
    {
        #region Local Variables
        string _name;
        string _property;
        DynamicObject _customtypename;
        int _searchmode;
        string _defaultvalue;
        string _visible;
        string _mandatory;
        string _filter;
        string _description;
        bool disposed;
        #endregion

        /// <summary>
        /// Not serialized. It is also not copied by the copy constructor, so a clone starts with
        /// false.
        /// </summary>
        [JsonIgnore]
        public bool IsCustom { get; set; }

        public string name
        {
            get { return _name; }
            set
            {
                _name = value;
                onPropertyChanged(this, "name");

            }
        }
        public string property
        {
            get { return _property; }
            set
            {
                _property = value;
                onPropertyChanged(this, "property");

            }
        }

        public DynamicObject customtypename
        {
            get { return _customtypename; }
            set
            {
                _customtypename = value;
                onPropertyChanged(this, "customtypename");

            }
        }
        public int searchmode
        {
            get { return _searchmode; }
            set
            {
                _searchmode = value;
                onPropertyChanged(this, "searchmode");

            }
        }
        public string defaultvalue
        {
            get { return _defaultvalue; }
            set
            {
                _defaultvalue = value;
                onPropertyChanged(this, "defaultvalue");

            }
        }
        public string visible
        {
            get { return _visible; }
            set
            {
                _visible = value;
                onPropertyChanged(this, "visible");

            }
        }
        public string mandatory
        {
            get { return _mandatory; }
            set
            {
                _mandatory = value;
                onPropertyChanged(this, "mandatory");

            }
        }
        public string filter
        {
            get { return _filter; }
            set
            {
                _filter = value;
                onPropertyChanged(this, "filter");

            }
        }
        public string description
        {
            get { return _description; }
            set
            {
                _description = value;
                onPropertyChanged(this, "description");

            }
        }


        #region Constructor
        public jsonSearchPanelProperty() { }
        /// <summary>
        /// Assigns through the setters. No handlers can be attached yet, so no events fire.
        /// customtypename is a reference, so the copy shares the same DynamicObject instance as the
        /// source.
        /// </summary>
        public jsonSearchPanelProperty(jsonSearchPanelProperty other)
        {
            this.name = other.name;
            this.property = other.property;
            this.customtypename = other.customtypename;
            this.searchmode = other.searchmode;
            this.defaultvalue = other.defaultvalue;
            this.visible = other.visible;
            this.mandatory = other.mandatory;
            this.filter = other.filter;
            this.description = other.description;
        }
        #endregion

        #region DisposeClass

        /// <summary>
        /// Clearing goes through the setters. Subscribers therefore receive a PropertyChanged for
        /// each of the eight nulled fields. searchmode keeps its value.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (!disposed)
            {
                this.name = null;
                this.property = null;
                this.customtypename = null;
                this.defaultvalue = null;
                this.visible = null;
                this.mandatory = null;
                this.filter = null;
                this.description = null;

                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public object Clone() { return new jsonSearchPanelProperty(this); }

        ~jsonSearchPanelProperty()
        {
            Dispose(false);
        }
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises the event only when at least one handler is attached. The sender passed in is
        /// forwarded unchanged.
        /// </summary>
        private void onPropertyChanged(object sender, string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(sender, new PropertyChangedEventArgs(propertyName));
        }
    }
}
