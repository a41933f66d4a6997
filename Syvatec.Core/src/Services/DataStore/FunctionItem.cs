using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Syvatec.Core.Services.DataStore
{
    /// <summary>
    /// A node of an application's function menu: a group has SubMenus (possibly empty), a leaf has
    /// the Action that starts its function.
    /// </summary>
    public class FunctionItem : INotifyPropertyChanged
    {
        private bool _expanded;
        private int _level;
        private bool _selected;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Title { get; set; }
        public FunctionAction Action { get; set; }
        public FunctionItem Parent { get; set; }
        public List<FunctionItem> SubMenus { get; set; }

        public bool Expanded { get => _expanded; set => Set(ref _expanded, value); }
        /// <summary>
        /// Indentation in the shown tree.
        /// </summary>
        public int Level { get => _level; set => Set(ref _level, value); }
        public bool Selected { get => _selected; set => Set(ref _selected, value); }

        private void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
