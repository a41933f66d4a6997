/*
 * Holds the statement objects that are read from JSON under the names servicecall, execfunction,
 * remove, refresh, initviewmodel, showform and closeform. Each one runs through Engage, which
 * reads and writes entries of a DynamicObject view model and calls into SyvatecService to parse
 * parameters, call services, run functions or push and pop forms. Statements that take a scope
 * step up the Owner chain before writing: one level for function, two for app and three for
 * global. A jsonProcessView whose totalrecord is -1 keeps its rows in its records array. Any other
 * totalrecord value means the rows live in a ConcurrentDictionary stored in viewModel.Owner under
 * its BufferGUID. Every class pairs Engage with a Dispose pattern that nulls its string
 * properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Syvatec.Core.Rest.Interfaces;
using Syvatec.Core.ViewModels;
using Syvatec.Core.Services;
using Syvatec.Core.Filters;
using MvvmCross;
using Syvatec.Core.Interfaces;
using System.Collections.Concurrent;
using System.Linq.Expressions;
using Newtonsoft.Json.Linq;


namespace Syvatec.Core.Rest.Objects
{
    /// <summary>
    /// Calls a remote service and stores the result under name in the view model chosen by scope.
    /// The whole object is passed to ServiceCallAsync, so view, service and verb reach that call
    /// through this instance.
    /// </summary>
    [JsonObject("servicecall")]
    public class jsonServicecall : IRestStatement , IRestInterface
    {
        public string name { get; set; }
        public string view { get; set; }
        public string service { get; set; }
        /// <summary>
        /// Request parameters, handed to Parse together with the calling view model. Parse turns
        /// them into the JSON text that is sent.
        /// </summary>
        public DynamicObject parameters { get; set; }
        public string verb { get; set; }
        /// <summary>
        /// The scope is read and written as the enum member name rather than its number.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public jsonSetvar.ESetVarScope scope { get; set; } = jsonSetvar.ESetVarScope.function;
        /// <summary>
        /// When empty, a jsonProcessView result is stored whole. When set, only its records array
        /// is stored and the view object is disposed.
        /// </summary>
        public string target { get; set; }
        public async Task Engage(SyvatecService syvatecService, DynamicObject viewModel, jsonFunction function = null)
        {
            App.DebugOutput?.StartRoutine(DebugItem.EDebugItemType.Statement, "ServiceCall");
            // Keeps the view model that was passed in, so parameters are parsed against it even
            // after viewModel is moved up to the target scope.
            var _viewModel = viewModel;
            // Picks the view model that receives the result: function is Owner, app is Owner.Owner
            // and global is three levels up. Any other enum value writes into the passed view
            // model itself.
            switch (scope)
            {
                case jsonSetvar.ESetVarScope.function:
                    viewModel = viewModel.Owner;
                    break;
                case jsonSetvar.ESetVarScope.app:
                    viewModel = viewModel.Owner.Owner;
                    break;
                case jsonSetvar.ESetVarScope.global:
                    viewModel = viewModel.Owner.Owner.Owner;
                    break;
            }

            try
            {


                // Caps a literal page size at 100, so "250" becomes "100" while "50" is left
                // alone. A value starting with "&" is not a literal and is skipped, and so is a
                // non-string value, because the as-string pattern fails. The cap is written back
                // into parameters, so it persists for later runs of this statement.
                if (parameters.ContainsKey("pagesize"))
                {
                    if (((parameters["pagesize"] as string) is string pagesize && !pagesize.StartsWith("&")))
                    {
                        // A literal string that is not a number makes Convert.ToInt32 throw. The
                        // outer catch then logs the error and passes it on.
                        if (Convert.ToInt32(parameters["pagesize"]) > 100)
                            parameters["pagesize"] = 100.ToString();
                    }
                }

                // Parse runs against the original view model, not the scope target.
                string jsonParameters = syvatecService.Parse(parameters, _viewModel);
                App.DebugOutput?.LogRoutine($"{name ?? "null"} {jsonParameters ?? "null"}");
                var jsonData = await syvatecService.ServiceCallAsync(this, jsonParameters);
                // An empty response clears the variable to null instead of leaving the old value.
                if (jsonData is jsonEmpty)
                {
                    viewModel[name] = null;
                    return;
                }
                else if (jsonData is DynamicObject)
                {
                    // Object results are stored directly. "_phantom" is set to false only when it
                    // is missing or null, so an existing true or false value survives.
                    viewModel[name] = (DynamicObject)jsonData;
                    if (!(viewModel[name] as DynamicObject).ContainsKey("_phantom") || (viewModel[name] as DynamicObject)["_phantom"] == null)
                        (viewModel[name] as DynamicObject)["_phantom"] = false;
                    
                    return;
                }
                else if (jsonData is jsonProcessView)
                {
                    // Without a target, the old view's records are dropped before the new view
                    // replaces it. _RowCount and _TotalRecord are set from the new view's
                    // recordcount and totalrecord.
                    if (string.IsNullOrEmpty(target))
                    {
                        if ((viewModel[name] as jsonProcessView) is jsonProcessView currentView)
                            currentView.records = null;

                        viewModel[name] = ((jsonProcessView)jsonData);
                        viewModel["_RowCount"] = ((jsonProcessView)jsonData).recordcount;
                        viewModel["_TotalRecord"] = ((jsonProcessView)jsonData).totalrecord;
                        return;
                    }

                    // With a target, only the rows are kept. records is detached from the view
                    // before Dispose, so the disposed view no longer refers to the array now held
                    // by the view model.
                    var data = ((jsonProcessView)jsonData).records;
                    
                    ((jsonProcessView)jsonData).records = null;
                    viewModel[name] = data;
                    viewModel["_RowCount"] = ((jsonProcessView)jsonData).recordcount;
                    viewModel["_TotalRecord"] = ((jsonProcessView)jsonData).totalrecord;
                    ((jsonProcessView)jsonData).Dispose();
                    
                    return;
                }

                // A scalar result is converted by trying Double, then Int64, then DateTime, then
                // string. The first conversion that does not throw wins. If every attempt throws,
                // the variable is set to null.
                object val = null;
                if (val == null)
                {
                    try
                    {
                        val = jsonData.ToValue<Double>();
                    }
                    catch (Exception) { }
                }
                if (val == null)
                {
                    try
                    {
                        val = jsonData.ToValue<Int64>();
                    }
                    catch (Exception) { }
                }
                if (val == null)
                {
                    try
                    {
                        val = jsonData.ToValue<DateTime>();
                    }
                    catch (Exception) { }
                }
                if (val == null)
                {
                    try
                    {
                        val = jsonData.ToValue<string>();
                    }
                    catch (Exception) { }
                }
                viewModel[name] = val;

            }
            catch (Exception ex)
            {
                // Unlike the other statements here, a failure is logged and then passed on to the
                // caller instead of being shown in an alert.
                App.DebugOutput?.LogRoutine($"Exception: {ex.Message}");
                throw ex;
            }
            finally
            {
                _viewModel = null;
           
                // Sits in finally, so the debug routine is ended on the early returns above and
                // when an exception is rethrown.
                App.DebugOutput?.EndRoutine();
            }
        }
        #region IDisposable Support
        /// <summary>
        /// Makes a second Dispose call do nothing.
        /// </summary>
        private bool disposed = false; // To detect redundant calls

        /// <summary>
        /// An explicit Dispose also disposes the parameters object. The finalizer path only drops
        /// references. scope and target are not touched.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    parameters?.Dispose();
                }

                name = null;
                view = null;
                service = null;
                parameters = null;
                verb = null;

                disposed = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            // After an explicit Dispose, the finalizer is not run.
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Runs only when Dispose was never called, and takes the path that does not dispose
        /// parameters.
        /// </summary>
        ~jsonServicecall()
        {
            Dispose(false);
        }

        #endregion
    }
    /// <summary>
    /// Runs another function, named by app and function, with parameters parsed against the current
    /// view model, and shows its result. A "callback" parameter is registered first.
    /// </summary>
    [JsonObject("execfunction")]
    public class jsonExecfunction : IRestStatement , IRestInterface
    {
        public string app { get; set; }
        public string function { get; set; }
        public string title { get; set; }
        public DynamicObject parameters { get; set; }

        public async Task Engage(SyvatecService syvatecService, DynamicObject viewModel, jsonFunction _function = null)
        {
            App.DebugOutput?.StartRoutine(DebugItem.EDebugItemType.Statement, "ExecFunction");
            // Without a caller-supplied function, the active function's Functions is used. It is
            // needed only to register the callback.
            if (_function == null)
                _function = syvatecService.ActiveFunction.Functions;
            try
            {
                // Because of the null-conditional call, Parse is evaluated for this log line only
                // when DebugOutput exists. The call below parses the parameters again on its own.
                App.DebugOutput?.LogRoutine($"app({app ?? "null"}) name({function ?? "null"}) parameters({syvatecService.Parse(parameters, viewModel) ?? "null"})");
                // The callback name is pushed together with the current view model and function
                // before the other function is executed and shown. A null parameters object throws
                // here and ends in the alert below.
                if (parameters.ContainsKey("callback"))
                {
                    syvatecService.PushCallback(parameters["callback"] as string, viewModel, _function);
                }
                // The result of ExecFunctionAsync is passed straight to ShowFunction, so nothing
                // is shown if the execution throws.
                await syvatecService.ShowFunction(await syvatecService.ExecFunctionAsync(this, syvatecService.Parse(parameters, viewModel)));
            }
            catch (Exception ex)
            {
                // Errors are not rethrown. They are shown in an alert titled "Exception", with the
                // translation of "Done" as its last argument.
                App.DebugOutput?.LogRoutine($"Exception: {ex.Message}");
                var title = syvatecService.Translations["Done"] as string;
                Mvx.Resolve<IDisplayDialog>().DisplayAlert("Exception", ex.Message, title);
            }
            App.DebugOutput?.EndRoutine();
        }
        #region IDisposable Support
        private bool disposed = false; // To detect redundant calls

        /// <summary>
        /// Only the disposing path also disposes parameters. Both paths drop the string references.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    parameters?.Dispose();
                }

                app = null;
                this.function = null;
                title = null;
                parameters = null;

                disposed = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            // After an explicit Dispose, the finalizer is not run.
            GC.SuppressFinalize(this);
        }
        ~jsonExecfunction()
        {
            Dispose(false);
        }

        #endregion
    }
    /// <summary>
    /// Removes records whose searchkey field matches one key, or a list of keys, from a list
    /// variable. A buffered process view is reloaded instead.
    /// </summary>
    [JsonObject("remove")]
    public class jsonRemove : IRestStatement, IRestInterface
    {
        public string destvariable { get; set; }
        /// <summary>
        /// A filter value that is initialized against the view model before use. It then either
        /// yields a bracketed list of keys or a single expression.
        /// </summary>
        public SyvatecFilter<string> value { get; set; }
        public string searchkey { get; set; }

        public async Task Engage(SyvatecService syvatecService, DynamicObject viewModel, jsonFunction function = null)
        {
            App.DebugOutput?.StartRoutine(DebugItem.EDebugItemType.Statement, "Remove");
            App.DebugOutput?.LogRoutine($"{destvariable ?? "null"} searchkey({searchkey ?? "null"}) value({(value != null ? (string)value : "null")})");

            try
            {
                // A leading "&" only marks a reference, so it is stripped to get the variable
                // name.
                var _destVariable = destvariable.TrimStart('&');
                var destValue = viewModel[_destVariable];
                // A missing or null variable means there is nothing to remove.
                if (destValue == null)
                    return;

                List<DynamicObject> destList = null;
                bool bufferedView = false;

                // A process view with totalrecord other than -1 is buffered and edited by reload.
                // Otherwise its records are copied into a list, which is null when records is
                // null. An array is copied too. Any other value yields an empty list, so the
                // variable ends up as an empty array.
                if (destValue is jsonProcessView)
                {
                    if ((destValue as jsonProcessView).totalrecord != -1)
                        bufferedView = true;
                    else
                        destList = (destValue as jsonProcessView).records?.ToList();
                }
                else if (destValue is DynamicObject[])
                    destList = (destValue as DynamicObject[]).ToList();
                else
                    destList = new List<DynamicObject>();

                // In buffered mode no record is removed locally. The buffer is invalidated and the
                // current view is updated so it fetches its rows again.
                if (bufferedView)
                {
                    (destValue as jsonProcessView).InvalidateBuffer();
                    await syvatecService.ActiveFunction.ViewModel.Current.View.Update(true);
                }
                else
                {
                    // Init must run before IsFilter and the string cast are read.
                    value.Init(viewModel);
                    if (value.IsFilter)
                    {
                        // A list such as ["a","b"] has its brackets trimmed and quotes removed,
                        // then is split on commas into a and b. Spaces are kept, so ["a", "b"]
                        // yields " b", which only matches a field holding " b".
                        var keys = ((string)value).Trim('[', ']').Replace("\"", string.Empty).Split(',');
                        foreach (var key in keys)
                        {
                            // Keys are compared without regard to case. Each key removes at most
                            // the first matching record.
                            var _index = destList.FindIndex(i => key.Equals(i[searchkey] as string, StringComparison.InvariantCultureIgnoreCase));
                            if (_index != -1)
                            {
                                // The removed record is disposed, since the list was its only
                                // holder here.
                                destList[_index].Dispose();
                                destList.RemoveAt(_index);
                            }
                        }
                    }
                    else
                    {
                        // In the single form, the value is parsed against the view model and the
                        // result is used as the one key to remove.
                        var key = syvatecService.Parse((string)value, viewModel);
                        var _index = destList.FindIndex(i => key.Equals(i[searchkey] as string, StringComparison.InvariantCultureIgnoreCase));
                        if (_index != -1)
                        {
                            destList[_index].Dispose();
                            destList.RemoveAt(_index);
                        }
                    }

                    // For a process view, only its records are replaced through the "name.records"
                    // path, so the view object stays in place. A plain array variable is replaced
                    // whole.
                    if (destValue is jsonProcessView)
                        viewModel[_destVariable + ".records"] = destList.ToArray();
                    else
                        viewModel[_destVariable] = destList.ToArray();
                }

                destList = null;
            }
            catch (Exception ex)
            {
                App.DebugOutput?.LogRoutine($"Exception: {ex.Message}");
                var title = syvatecService.Translations["Done"] as string;
                Mvx.Resolve<IDisplayDialog>().DisplayAlert("Exception", ex.Message, title);
            }
            App.DebugOutput?.EndRoutine();
        }
        #region IDisposable Support
        private bool disposed = false; // To detect redundant calls

        /// <summary>
        /// No disposing branch: only references are dropped.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (!disposed)
            {
                destvariable = null;
                value = null;
                searchkey = null;

                disposed = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            // After an explicit Dispose, the finalizer is not run.
            GC.SuppressFinalize(this);
        }
        ~jsonRemove()
        {
            Dispose(false);
        }

        #endregion
    }
    /// <summary>
    /// Merges one record, or an array of records, from sourcevariable into destvariable by
    /// searchkey. A match is replaced and a new key is appended. When selected is set, a copy of
    /// the merged record is also stored under that name.
    /// </summary>
    [JsonObject("refresh")]
    public class jsonRefresh : IRestStatement , IRestInterface
    {
        public string destvariable { get; set; }
        public string sourcevariable { get; set; }
        public string searchkey { get; set; }
        public string selected { get; set; }

        public async Task Engage(SyvatecService syvatecService, DynamicObject viewModel, jsonFunction function = null)
        {
            App.DebugOutput?.StartRoutine(DebugItem.EDebugItemType.Statement, "Refresh");
            App.DebugOutput?.LogRoutine($"src({sourcevariable ?? "null"}) dst({destvariable ?? "null"}) searchkey({searchkey ?? "null"})");
            try
            {
                var _destVariable = destvariable.TrimStart('&');
                var _sourceVariable = sourcevariable.TrimStart('&');

                // The collector of the destination is set on the service for the length of this
                // statement. It is cleared again in finally.
                syvatecService.NativeCollector = viewModel.GetNativeCollector(_destVariable);
                var _destSrcValue = viewModel[_destVariable];
                var jsonData = viewModel[_sourceVariable];

                if (!String.IsNullOrEmpty(selected))
                {
                    // The trimmed name is written back into selected, so later runs see it without
                    // the "&".
                    selected = selected.TrimStart('&');
                }

                List<DynamicObject> valueList = null;

                string bufferGUID = null;
                ConcurrentDictionary<int, DynamicObject> bufferDict = null;

                // A null source ends the statement. A process view source first sets _RowCount
                // from its recordcount and then contributes only its records.
                if (jsonData != null)
                {
                    if (jsonData is jsonProcessView)
                    {
                        viewModel["_RowCount"] = (jsonData as jsonProcessView).recordcount;
                        jsonData = (jsonData as jsonProcessView).records;

                    }
                          
                }
                else
                    return;

                // As in remove, a buffered destination is edited through the dictionary in
                // viewModel.Owner under its BufferGUID, and valueList stays null. Any other
                // destination is copied into valueList, and a type that is neither a view nor an
                // array gives an empty list.
                if (_destSrcValue is jsonProcessView)
                {
                    if ((_destSrcValue as jsonProcessView).totalrecord != -1)
                    {
                        bufferGUID = (_destSrcValue as jsonProcessView).BufferGUID;
                        bufferDict = (ConcurrentDictionary<int, DynamicObject>)viewModel.Owner[bufferGUID];
                    }
                    else
                    {
                        valueList = (_destSrcValue as jsonProcessView).records.ToList();
                       
                    }
                        
                }
                else if (_destSrcValue is DynamicObject[])
                    valueList = (_destSrcValue as DynamicObject[]).ToList();
                else
                    valueList = new List<DynamicObject>();

                if (jsonData is DynamicObject[])
                {
                    
                    foreach (DynamicObject item in (jsonData as DynamicObject[]))
                    {
                        // A source record without a key gets a new GUID string, written into the
                        // source record itself. Such a record never matches an existing one, so it
                        // is appended.
                        if (string.IsNullOrEmpty(item[searchkey] as string))
                            item[searchkey] = Guid.NewGuid().ToString();

                        string elementKey = item[searchkey] as string;

                        if (valueList != null)
                        {
                            var index = valueList.FindIndex(i => elementKey.Equals(i[searchkey] as string, StringComparison.InvariantCultureIgnoreCase));
                            if (index == -1)
                            {
                                // Clones are stored, so the destination does not share records
                                // with the source. selected gets a further clone, separate from
                                // the list entry.
                                var newRecord = (DynamicObject)item.Clone();

                                valueList.Add(newRecord);
                                if (!String.IsNullOrEmpty(selected))
                                {
                                   viewModel[selected] = newRecord.Clone();
                                }
                            }
                            else
                            {
                                //Dispose old one for avoid memory leak
                                var destRecord = valueList[index];
                                var newRecord = item.Clone() as DynamicObject;
                                valueList[index] = newRecord;

                                if (destRecord != null)
                                {
                                    destRecord.Dispose();
                                    destRecord = null;
                                }

                                if (!String.IsNullOrEmpty(selected))
                                {
                                    viewModel[selected] = newRecord.Clone();

                                }
                            }
                            // The list is written back after each source item, not once at the
                            // end.
                            if (_destSrcValue is jsonProcessView)
                                viewModel[_destVariable + ".records"] = valueList.ToArray();
                            else
                                viewModel[_destVariable] = valueList.ToArray();
                        }
                        else if (bufferDict != null)
                        {
                            int dictKey = -1;
                            bool found = false;

                            // The buffer is searched in parallel, and state.Break stops the search
                            // once a match is seen. dictKey and found are set from inside the loop
                            // body.
                            Parallel.ForEach(bufferDict, (i, state) =>
                            {
                                if (elementKey.Equals(i.Value[searchkey] as string, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    dictKey = i.Key;
                                    found = true;
                                    state.Break();
                                }
                            });
                            
                            // A record missing from the buffer is not inserted. The buffer is
                            // invalidated and the current view is updated instead, and selected
                            // still receives a clone of the source item.
                            if (!found)
                            {
                                (_destSrcValue as jsonProcessView).InvalidateBuffer();
                                await syvatecService.ActiveFunction.ViewModel.Current.View.Update(true);

                                if (!String.IsNullOrEmpty(selected))
                                {
                                    viewModel[selected] = (DynamicObject)item.Clone();
                                }
                            }
                            else
                            {
                                //Dispose old one for avoid memory leak
                                var destRecord = bufferDict[dictKey];
                                // The buffered entry is replaced by a clone and the old record is
                                // disposed. selected gets a clone of the new entry.
                                bufferDict[dictKey] = (DynamicObject)item.Clone();
                                if (destRecord != null)
                                {
                                    destRecord.Dispose();
                                    destRecord = null;
                                }

                                if (!String.IsNullOrEmpty(selected))
                                {
                                    viewModel[selected] = bufferDict[dictKey].Clone();

                                }
                            }
                          
                        }
                    }
                }
                else
                {
                    // A single source object goes through the same key, replace-or-append and
                    // buffer steps as an array item.
                    if (string.IsNullOrEmpty((jsonData as DynamicObject)[searchkey] as string))
                        (jsonData as DynamicObject)[searchkey] = Guid.NewGuid().ToString();

                    string elementKey = (jsonData as DynamicObject)[searchkey] as string;

                    if (valueList != null)
                    {
                        var index = valueList.FindIndex(i => elementKey.Equals(i[searchkey] as string, StringComparison.InvariantCultureIgnoreCase));
                        if (index == -1)
                        {
                            var newRecord = (DynamicObject)(jsonData as DynamicObject).Clone();

                            valueList.Add(newRecord);
                            if (!String.IsNullOrEmpty(selected))
                            {
                                viewModel[selected] = newRecord.Clone();
                            }
                        }
                        else
                        {
                            //Dispose old one for avoid memory leak
                            var destRecord = valueList[index];
                            var newRecord = (jsonData as DynamicObject).Clone() as DynamicObject;
                            valueList[index] = newRecord;

                            if (destRecord != null)
                            {
                                destRecord.Dispose();
                                destRecord = null;
                            }

                            if (!String.IsNullOrEmpty(selected))
                            {
                                viewModel[selected] = newRecord.Clone();

                            }
                        }
                        // For a single object, the list is written back once, through
                        // "name.records" for a process view or as the whole variable otherwise.
                        if (_destSrcValue is jsonProcessView)
                        {
                            viewModel[_destVariable + ".records"] = valueList.ToArray();
                        }
                        else
                        {
                            viewModel[_destVariable] = valueList.ToArray();
                        }


                    }
                    else if (bufferDict != null)
                    {
                        int dictKey = -1;
                        bool found = false;

                        Parallel.ForEach(bufferDict, (i, state) =>
                        {
                            if (elementKey.Equals(i.Value[searchkey] as string, StringComparison.InvariantCultureIgnoreCase))
                            {
                                dictKey = i.Key;
                                found = true;
                                state.Break();
                            }
                        });

                        if (!found)
                        {
                            (_destSrcValue as jsonProcessView).InvalidateBuffer();
                            await syvatecService.ActiveFunction.ViewModel.Current.View.Update(true);

                            if (!String.IsNullOrEmpty(selected))
                            {
                                viewModel[selected] = (jsonData as DynamicObject).Clone();
                            }
                        }
                        else
                        {
                            //Dispose old one for avoid memory leak
                            var destRecord = bufferDict[dictKey];
                            var newRecord = (jsonData as DynamicObject).Clone() as DynamicObject;
                            bufferDict[dictKey] = newRecord;
                            if (destRecord != null)
                            {
                                destRecord.Dispose();
                                destRecord = null;
                            }

                            if (!String.IsNullOrEmpty(selected))
                            {
                                viewModel[selected] = newRecord.Clone();

                            }
                        }
                        
                    }
                }

            }
            catch (Exception ex)
            {
                App.DebugOutput?.LogRoutine($"Exception: {ex.Message}");
                var title = syvatecService.Translations["Done"] as string;
                Mvx.Resolve<IDisplayDialog>().DisplayAlert("Exception", ex.Message, title);
            }
            finally
            {
                // Clears the collector on every path, including the early return for a null source
                // and the error path.
                syvatecService.NativeCollector = null;
            }
            App.DebugOutput?.EndRoutine();
        }
        #region IDisposable Support
        private bool disposed = false; // To detect redundant calls

        /// <summary>
        /// Only references are dropped. selected is left as it is.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (!disposed)
            {
                destvariable = null;
                sourcevariable = null;
                searchkey = null;

                disposed = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        ~jsonRefresh()
        {
            Dispose(false);
        }

        #endregion
    }
    /// <summary>
    /// Creates a fresh view model from a named definition of the function and stores it under name
    /// in the view model chosen by scope.
    /// </summary>
    [JsonObject("initviewmodel")]
    public class jsonInitViewModel : IRestStatement , IRestInterface
    {
        public string name { get; set; }
        /// <summary>
        /// Same scope rules as servicecall: function, app and global step up one, two and three
        /// Owner levels.
        /// </summary>
        public jsonSetvar.ESetVarScope scope { get; set; } = jsonSetvar.ESetVarScope.function;
        public string viewmodel { get; set; }
        public async Task Engage(SyvatecService syvatecService, DynamicObject viewModel, jsonFunction function = null)
        {
            App.DebugOutput?.StartRoutine(DebugItem.EDebugItemType.Statement, "InitViewModel");
            App.DebugOutput?.LogRoutine($"{name ?? "null"} viewmodel({viewmodel ?? "null"}) scope({scope.ToString()})");

            // Without a caller-supplied function, definitions are looked up in the active
            // function's Functions.
            if (function == null)
                function = syvatecService.ActiveFunction.Functions;
            switch (scope)
            {
                case jsonSetvar.ESetVarScope.function:
                    viewModel = viewModel.Owner;
                    break;
                case jsonSetvar.ESetVarScope.app:
                    viewModel = viewModel.Owner.Owner;
                    break;
                case jsonSetvar.ESetVarScope.global:
                    viewModel = viewModel.Owner.Owner.Owner;
                    break;
            }

            try
            {
                // An unknown viewmodel name leaves the target untouched and shows no error.
                if (function.viewmodel.ContainsKey(viewmodel))
                {
                    // Makes sure the key exists before the assignment below.
                    if (!viewModel.ContainsKey(name))
                        viewModel.Add(name, null);

                    DynamicObject subViewModel = new DynamicObject();
                    // Init finishes before the object is stored under name, so the stored value is
                    // always a view model that has been through Init.
                    await function.viewmodel[viewmodel].Init(subViewModel, syvatecService);
                    viewModel[name] = subViewModel;
                    subViewModel = null;
                }
            }
            catch (Exception ex)
            {
                App.DebugOutput?.LogRoutine($"Exception: {ex.Message}");
                var title = syvatecService.Translations["Done"] as string;
                Mvx.Resolve<IDisplayDialog>().DisplayAlert("Exception", ex.Message, title);
            }
            App.DebugOutput?.EndRoutine();
        }
        #region IDisposable Support
        /// <summary>
        /// Makes a second Dispose call do nothing.
        /// </summary>
        private bool disposed = false; // To detect redundant calls

        protected void Dispose(bool disposing)
        {
            if (!disposed)
            {
                name = null;
                viewmodel = null;
disposed = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        ~jsonInitViewModel()
        {
            Dispose(false);
        }

        #endregion
    }
    /// <summary>
    /// Shows a form by name: the current view model is pushed with the form, initialized from the
    /// named definition and then displayed.
    /// </summary>
    [JsonObject("showform")]
    public class jsonShowform : IRestStatement, IRestInterface
    {
        /// <summary>
        /// The form definition found on the last run. It is disposed together with this statement.
        /// </summary>
        jsonComponent_Form _form;

        public string name { get; set; }
        public string view { get; set; }

        public string viewmodel { get; set; }

        
        public async Task Engage(SyvatecService syvatecService, DynamicObject viewModel, jsonFunction function = null)
        {
            App.DebugOutput?.StartRoutine(DebugItem.EDebugItemType.Statement, "ShowForm");
            App.DebugOutput?.LogRoutine($"{name ?? "null"} view({view ?? "null"}) viewmodel({viewmodel ?? "null"})");

            try
            {

                // Nothing happens when the requested view is already the current one, so showing
                // the same form twice does not push it twice.
                if (syvatecService.ActiveFunction.ViewModel.Current == null || syvatecService.ActiveFunction.ViewModel.Current.ViewName != view)
                {
                    // DisableBind is set before the form is looked up and initialized.
                    DynamicController.DisableBind = true;

                    if (function == null)
                        function = syvatecService.ActiveFunction.Functions;

                    // The view must be a jsonComponent_Form. Any other kind gives null, and the
                    // next line throws into the alert.
                    _form = function.view[view] as jsonComponent_Form;
                    _form.ViewModel = viewmodel;
                    
                    // Order matters: the name is assigned as "this" at function scope, the view
                    // model is pushed with the form, the definition's Init runs, the form's
                    // InitViewModel runs, and only then is the view displayed.
                    viewModel.Assign("this", name, jsonSetvar.ESetVarScope.function);
                    syvatecService.ActiveFunction.ViewModel.PushViewModel(viewModel, _form);
                    
                    // The passed view model is initialized in place rather than replaced by a new
                    // one.
                    await function.viewmodel[viewmodel].Init(viewModel, syvatecService);
                    _form.InitViewModel(viewModel);
                    // The display request carries only the view name and the active function.
                    DynamicArgs dynamicArgs = new DynamicArgs(syvatecService.ActiveFunction) { Name = view };
                    syvatecService.DisplayDynamicView(dynamicArgs, false);
                }

            }

            catch (Exception ex)
            {
                App.DebugOutput?.LogRoutine($"Exception: {ex.Message}");
                var title = syvatecService.Translations["Done"] as string;
                Mvx.Resolve<IDisplayDialog>().DisplayAlert("Exception", ex.Message, title);
            }
            App.DebugOutput?.EndRoutine();
        }

        #region IDisposable Support
        private bool disposed = false; // To detect redundant calls

        /// <summary>
        /// An explicit Dispose also disposes the cached form. Both paths drop all references.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    _form?.Dispose();
                }

                name = null;
                view = null;
                viewmodel = null;
                _form = null;

                disposed = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        ~jsonShowform()
        {
            Dispose(false);
        }

        #endregion
    }
    /// <summary>
    /// Pops a form's view model from the active function's stack, by view name or with no name.
    /// </summary>
    [JsonObject("closeform")]
    public class jsonCloseform : IRestStatement, IRestInterface
    {
        public string view { get; set; }
        public async Task Engage(SyvatecService syvatecService, DynamicObject viewModel, jsonFunction function = null)
        {
            // An empty name is turned into null, so PopViewModel gets the same value for "" and
            // null. The change is stored back into view.
            if (view == String.Empty)
                view = null;
            App.DebugOutput?.StartRoutine(DebugItem.EDebugItemType.Statement, "CloseForm");
            App.DebugOutput?.LogRoutine($"{view ?? "null"}");
            try
            {
                // Errors from the pop are shown in an alert and not passed on.
                syvatecService.ActiveFunction.ViewModel.PopViewModel(view);
            }
            catch (Exception ex)
            {
                App.DebugOutput?.LogRoutine($"Exception: {ex.Message}");
                var title = syvatecService.Translations["Done"] as string;
                Mvx.Resolve<IDisplayDialog>().DisplayAlert("Exception", ex.Message, title);
            }
            App.DebugOutput?.EndRoutine();
        }
        #region IDisposable Support
        private bool disposed = false; // To detect redundant calls

        /// <summary>
        /// Only the view reference is dropped, on either path.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (!disposed)
            {
                view = null;
                disposed = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        ~jsonCloseform()
        {
            Dispose(false);
        }

        #endregion
    }

}
