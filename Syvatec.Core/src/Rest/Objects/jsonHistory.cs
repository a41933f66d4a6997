/*
 * Turns raw change records into a tree of bindable history rows. The constructor sends the records
 * in parallel to addObject. addObject reads each record's id, username and timestamp into a
 * jsonHistoryDefault and turns its deleted, inserted and changes sections into a jsonHistoryObject
 * row. addProperty then recurses through nested arrays and objects, hanging jsonHistoryObject and
 * jsonHistoryProperty nodes under each row's properties. Rows and array nodes that end up with no
 * properties are disposed and dropped. Rows read the static HistoryViewModel for their visibility
 * and show command, so it must be assigned before rows are bound.
 */
using MvvmCross.Commands;
using Newtonsoft.Json.Linq;
using Plugin.DeviceInfo;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Syvatec.Core.ViewModels;

namespace Syvatec.Core.Rest.Objects
{
    public class jsonHistory: IDisposable
    {
        private bool disposed;

        /// <summary>
        /// Rows built by the constructor, exposed read-only through Items.
        /// </summary>
        private jsonHistoryBaseClass[] _object { get; set; }
        public string _class { get; private set; }

        public string id { get; private set; }

        public DateTime? FromDate { get; private set; }

        public DateTime? ToDate { get; private set; }

        public jsonHistoryBaseClass[] Items => _object;

        public string title { get; private set; }

        /// <summary>
        /// Becomes "Trash" in the constructor when id is null or empty.
        /// </summary>
        public string Type { get; set; } = "History";

        /// <summary>
        /// Static and shared by every row of every history. VisibleHistory and ShowHistoryCommand
        /// go through it.
        /// </summary>
        public static HistoryViewModel ViewModel { get; set; }


        /// <summary>
        /// Each record is converted on its own parallel iteration into a ConcurrentBag. The bag has
        /// no defined order, so Items need not follow the order of objs. Records that yield no
        /// properties are dropped, so Items can be shorter than objs.
        /// </summary>
        public jsonHistory(string _class, string id, string title, DateTime? fromdate, DateTime? todate, DynamicObject[] objs)
        {
            {
                ConcurrentBag<jsonHistoryBaseClass> list = new ConcurrentBag<jsonHistoryBaseClass>();
                System.Threading.Tasks.Parallel.ForEach(objs, (obj) =>
                {
                    addObject(_class, obj, list);
                });
                // ToArray copies the rows out first. Draining the bag afterwards leaves them alive
                // in _object.
                _object = list.ToArray();
                while (list.Count > 0)
                    list.TryTake(out jsonHistoryBaseClass item);
                list = null;
            }

            this._class = _class;
            this.id = id;
            this.title = title;
            // For example, an empty id ("") marks the history as Trash and a non-empty id keeps
            // "History".
            if (String.IsNullOrEmpty(id))
                Type = "Trash";
            FromDate = fromdate;
            ToDate = todate;
        }

        /// <summary>
        /// Both paths dispose every row, and through each row its nested nodes, then drop the
        /// references. title, FromDate and ToDate are kept.
        /// </summary>
        protected  void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (_object != null)
                    foreach (var item in _object)
                        item.Dispose();
                _object = null;
                id = null;
                _class = null;
                Type = null;

                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~jsonHistory()
        {
            Dispose(false);
        }


        /// <summary>
        /// obj must hold "id", "username" and "when", and "when" must cast to DateTime. For
        /// example, a record with inserted {"Reference": …, "Name": {"New": "x"}} becomes one
        /// insert row holding a single Name leaf with newValue "x"; the Reference entry is skipped.
        /// </summary>
        private void addObject(string _class, DynamicObject obj, ConcurrentBag<jsonHistoryBaseClass> list)
        {
            jsonHistoryDefault global = new jsonHistoryDefault {
                default_id =(string) obj["id"],
                default_username = (string)obj["username"],
                default_when = (DateTime)obj["when"]
            };

            jsonHistoryBaseClass row = new jsonHistoryObject(global)
            {
                _class = _class,
            };

            {
                // Sections are checked in the order deleted, inserted, changes, and each one
                // present overwrites the operation, so a record with both inserted and changes
                // ends up as update. global.default_operation is kept in step for nodes created
                // afterwards.
                if (obj.ContainsKey("deleted"))
                {
                    global.default_operation = row.operation = jsonHistoryBaseClass.EHistoryOperation.delete;
                    foreach (var t in (JObject)obj["deleted"])
                    {
                        // "Reference" entries are skipped here and at every nested level.
                        if (t.Key != "Reference")
                            addProperty(t.Key, t.Value, jsonHistoryBaseClass.EHistoryOperation.delete, global, row.properties);
                    }
                }

                if (obj.ContainsKey("inserted"))
                {
                    global.default_operation = row.operation = jsonHistoryBaseClass.EHistoryOperation.insert;
                    foreach (var t in (JObject)obj["inserted"])
                    {
                        if (t.Key != "Reference")
                            addProperty(t.Key, t.Value, jsonHistoryBaseClass.EHistoryOperation.insert, global, row.properties);
                    }
                }

                if (obj.ContainsKey("changes"))
                {
                    global.default_operation = row.operation = jsonHistoryBaseClass.EHistoryOperation.update;
                    foreach (var t in (JObject)obj["changes"])
                        if (t.Key != "Reference")
                            addProperty(t.Key, t.Value, jsonHistoryBaseClass.EHistoryOperation.update, global, row.properties);
                }

            }

            // A row is kept only if at least one property node was added under it.
            if (row.properties.Count > 0)
                list.Add(row);
            else
                row.Dispose();
            // The row and its nodes copied global's values in their constructors, so clearing
            // global now leaves them unchanged.
            global.Dispose();
            global = null;
        }

        /// <summary>
        /// An array becomes a jsonHistoryObject node whose children come from recursion. Any other
        /// token becomes a jsonHistoryProperty leaf. The result goes into list, which is the
        /// properties list of the calling row or node.
        /// </summary>
        public void addProperty(string name, JToken obj, jsonHistoryBaseClass.EHistoryOperation operation, jsonHistoryDefault historyDefault, List<jsonHistoryBaseClass> list)
        {
            if (obj is JArray)
            {
                jsonHistoryBaseClass item = new jsonHistoryObject(historyDefault)
                {
                    name = name,
                    operation = operation
                };

                foreach (var oitem in obj as JArray)
                {
                    // Each array element is cast to JObject. Its properties whose values aren't
                    // objects are skipped, and the name of each remaining one (deleted, inserted
                    // or changes) picks the operation given to its children.
                    foreach (var p in ((JObject)oitem).Properties())
                    {
                        if (!(p.Value is JObject))
                            continue;
                        // Taken from the object's "_class" property. Across several objects the
                        // last one wins, and an object without _class sets it back to null.
                        item._class = (string)((JObject)p.Value).Properties().Where(i=>i.Name == "_class").FirstOrDefault()?.Value;

                        switch (p.Name)
                        {
                            case "deleted":
                                foreach (var t in ((JObject)p.Value).Properties())
                                {
                                    if (t.Name != "Reference")
                                        addProperty(t.Name, t.Value, jsonHistoryBaseClass.EHistoryOperation.delete, historyDefault, item.properties);
                                }

                                break;
                            case "inserted":
                                foreach (var t in ((JObject)p.Value).Properties())
                                {
                                    if (t.Name != "Reference")
                                        addProperty(t.Name, t.Value, jsonHistoryBaseClass.EHistoryOperation.insert, historyDefault, item.properties);
                                }
                                break;
                            case "changes":
                                foreach (var t in ((JObject)p.Value).Properties())
                                {
                                    if (t.Name != "Reference")
                                        addProperty(t.Name, t.Value, jsonHistoryBaseClass.EHistoryOperation.update, historyDefault, item.properties);
                                }
                                break;
                        }
                    }
                }
                // Array nodes with no children are disposed rather than added.
                if (item.properties.Count > 0)
                    list.Add(item);
                else
                    item.Dispose();
            }
            else
            {
                jsonHistoryBaseClass item = new jsonHistoryProperty(historyDefault)
                {
                    name = name,
                    operation = operation
                };

                // A scalar value becomes the leaf's _class. An object supplies New, Old and
                // _class, and any other keys are ignored. The leaf is added even if no key
                // matched.
                if (obj is JValue)
                {
                    item._class = (string)((JValue)obj).Value;
                }
                else
                {
                    foreach (var p in ((JObject)obj).Properties())
                    {
                        switch (p.Name)
                        {
                            case "New":
                                (item as jsonHistoryProperty).newValue = (string)p.Value;
                                break;
                            case "Old":
                                (item as jsonHistoryProperty).oldValue = (string)p.Value;
                                break;
                            case "_class":
                                item._class = (string)p.Value;
                                break;
                        }
                    }
                }
                list.Add(item);
            }
        }
    }

    /// <summary>
    /// Carries one record's shared id, username, timestamp and operation into the constructors of
    /// its row and nodes. Dispose clears only the two strings.
    /// </summary>
    public class jsonHistoryDefault : IDisposable
    {
        private bool disposed;

        public string default_id { get; set; }
        public string default_username { get; set; }
        public DateTime default_when { get; set; }
        public jsonHistoryBaseClass.EHistoryOperation default_operation { get; set; }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                default_id = null;
                default_username = null;
                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~jsonHistoryDefault()
        {
            Dispose(false);
        }
    }

    /// <summary>
    /// Base of every history row and node. id, username, when and operation are copied from a
    /// jsonHistoryDefault once, at construction, so later changes to that default don't reach the
    /// node.
    /// </summary>
    public class jsonHistoryBaseClass: IDisposable
    {
        private bool disposed;
        private MvxCommand<jsonHistoryBaseClass> _showHistoryCommand;

        public string id { get; set; }

        public string username { get; set; }

        public DateTime when { get; set; }

        public string name { get; set; }

        public string _class { get; set; }

        public EHistoryOperation operation { get; set; }

        /// <summary>
        /// Child nodes. Dispose recurses through them.
        /// </summary>
        public List<jsonHistoryBaseClass> properties { get; private set; } = new List<jsonHistoryBaseClass>();

        public jsonHistoryBaseClass(jsonHistoryDefault defaultHistory)
        {
            id = defaultHistory.default_id;
            username = defaultHistory.default_username;
            when = defaultHistory.default_when;
            operation = defaultHistory.default_operation;
        }

        /// <summary>
        /// Children are disposed on both paths, whatever disposing is, before the references are
        /// dropped.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                foreach (var item in properties)
                    item.Dispose();
                properties.Clear();
                properties = null;
                id = null;
                username = null;
                name = null;
                _class = null;

                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~jsonHistoryBaseClass()
        {
            Dispose(false);
        }

        /// <summary>
        /// Reads through the static jsonHistory.ViewModel, which must be set.
        /// </summary>
        public bool VisibleHistory => jsonHistory.ViewModel.VisibleHistory;

        public MvxCommand<jsonHistoryBaseClass> ShowHistoryCommand
        {
            get
            {
                // Created on first read and reused after that. The command ignores its parameter
                // and always passes this node.
                _showHistoryCommand = _showHistoryCommand ?? new MvxCommand<jsonHistoryBaseClass>((item) => { jsonHistory.ViewModel.DoShowHistory(this); });

                return _showHistoryCommand;
            }
        }

        public string Icon
        {
            get
            {
                // update and any other value share the last glyph.
                switch (operation)
                {
                    case EHistoryOperation.delete:
                        return "\uf014";
                    case EHistoryOperation.insert:
                        return "\uf067";
                    case EHistoryOperation.update:
                    default:
                        return "\uf040";
                }
            }
        }

        public MvvmCross.UI.MvxColor TextColor
        {
            get
            {
                // Named nodes use black text. Unnamed ones, whose Text falls back to _class, use a
                // second fixed color.
                if (!string.IsNullOrEmpty(name))
                    return new MvvmCross.UI.MvxColor(0, 0, 0, 255);
                else
                    return new MvvmCross.UI.MvxColor(245, 132, 36, 255);
            }
        }

        /// <summary>
        /// Falls back to _class when name is null or empty.
        /// </summary>
        public string Text
        {
            get
            {
                if (!string.IsNullOrEmpty(name))
                    return name;
                else
                    return _class;
            }
        }

        public enum EHistoryOperation
        {
            insert,
            delete,
            update
        }
    }
}
