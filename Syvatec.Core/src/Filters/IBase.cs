using System.Collections.Generic;

namespace Syvatec.Core.Filters
{
    /// <summary>
    /// Role of a node while the parser builds the tree.
    /// </summary>
    internal enum IBaseType
    {
        comparison,
        @operator,
        not,
        logical,
        field,
        element
    }

    /// <summary>
    /// Node of a parsed filter expression. Push and Set attach a new node to the parser stack;
    /// value assignments append operands to array.
    /// </summary>
    internal interface IBase
    {
        object Eval(IDictionary<string, object> viewModel, IBase parent = null);
        List<IBase> array { get; set; }
        IBase value { get; set; }
        IBase field { get; set; }
        bool IsNull { get; set; }
        IBaseType type { get; }
        IBase _operator { get; set; }
        bool AcceptArrayValue { get; }
        void Push(Stack<IBase> stack);
        void Set(Stack<IBase> stack);
    }
}
