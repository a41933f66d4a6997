/*
 * Base for the bound components shown, holding binding, filter, formatting and action settings.
 * Clone fills each unset local value from a template component after jsonFamily's own merge, and
 * copies filters and additional properties through their Clone methods instead of assigning them.
 * Action arrays and commands may stay shared with the template, which Clone records in
 * inheritedActions so that Dispose frees only the actions this instance owns. Subclass Clone
 * overloads call down this chain, so base values are merged before their own.
 */
using System.Linq;
using Newtonsoft.Json;
using Syvatec.Core.Filters;
using Syvatec.Core.Rest.Interfaces;
using Syvatec.Core.ViewModels;
namespace Syvatec.Core.Rest.Objects
{
    public class jsonComponent : jsonFamily
    {
        public string bind { get; set; }
        public SyvatecFilter mandatory { get; set; }
        public SyvatecFilter enabled { get; set; }
        public SyvatecFilter visible { get; set; }
        public DynamicObject additionalproperties { get; set; }
        public SyvatecFilter title { get; set; }

        public string formatref { get; set; }
        public string onchange { get; set; }
        public jsonComponent_Command[] actions { get; set; }

        [JsonIgnore]
        public string BindingSource => string.IsNullOrEmpty(bind) ? name : bind.Substring(1);

        public void Clone(jsonComponent other)
        {
            base.Clone(other);

            // Local values win; each field comes from the template only when unset, and filters go
            // through SyvatecFilter.Clone rather than being assigned, so Dispose later frees them
            // as owned.
            if (string.IsNullOrEmpty(bind))
                bind = other.bind;
            if (mandatory==null && other.mandatory!=null)
                mandatory = SyvatecFilter.Clone(other.mandatory);
            if (enabled==null && other.enabled!=null)
                enabled = SyvatecFilter.Clone(other.enabled);
            if (visible==null && other.visible!=null)
                visible = SyvatecFilter.Clone(other.visible);
            if (additionalproperties==null && other.additionalproperties!=null)
                additionalproperties = (DynamicObject)other.additionalproperties.Clone();
            if (title==null && other.title!=null)
                title = SyvatecFilter.Clone(other.title);
            if (string.IsNullOrEmpty(formatref))
                formatref = other.formatref;
            if (string.IsNullOrEmpty(onchange))
                onchange = other.onchange;
            // Set even when the local array is kept, so Dispose can tell the template's commands
            // from local ones.
            inheritedActions = other.actions;
            if (actions == null)
                actions = other.actions;
            else
            {
                // The first local action with a given title supplies the key; untitled ones add none.
                var allCommands = actions.Where(i => i.title?.Value != null).GroupBy(i => i.title.Value.ToString()).ToDictionary(g => g.Key, g => g.First());
                var result = actions.ToList();
                if (other.actions != null)
                    foreach (var item in other.actions)
                    {
                        // Lookup keys come from title.Value while this check uses
                        // title.ToString(); a template action is added when untitled or when no
                        // key matches.
                        if (item.title?.Value == null || !allCommands.ContainsKey(item.title.ToString()))
                            result.Add(item);
                    }
                // Only this merge branch drops actions with an empty action string; e.g. local [A
                // with action "a"] plus template [C untitled with action "c", D untitled with
                // action ""] yields [A, C].
                actions = result.Where(i => !string.IsNullOrEmpty(i.action)).ToArray();
            }
        }

        /// <summary>
        /// Template action array captured by the last Clone; null when no Clone ran or the template
        /// had none, and then every action is treated as owned.
        /// </summary>
        private jsonComponent_Command[] inheritedActions;

        private bool disposed = false;

        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    mandatory?.Dispose();
                    enabled?.Dispose();
                    visible?.Dispose();
                    additionalproperties?.Dispose();
                    title?.Dispose();

                    // Each owned action is disposed before the array; those taken from the
                    // template, and any array holding them, are left to the template.
                    if (actions != null)
                        foreach (var item in actions)
                            if (inheritedActions == null || !inheritedActions.Contains(item))
                                item.Dispose();
                    if (inheritedActions == null)
                        actions?.Dispose();
                }

                bind = null;
                mandatory = null;
                enabled = null;
                visible = null;
                additionalproperties = null;
                title = null;
                formatref = null;
                onchange = null;
                actions = null;

                disposed = true;
            }

            // Reached on every call, including repeats after disposed is set.
            base.Dispose(disposing);
        }
    }
}
