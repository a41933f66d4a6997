using System;
using System.Collections.Generic;
using Syvatec.Core.Filters;
using Syvatec.Core.Interfaces;
using Syvatec.Core.ViewModels;
namespace Syvatec.Core.Validators
{
	/// <summary>
	/// Required validator.
	/// </summary>
	public class RequiredValidator : IValidator<bool>, IFilterValidator, IDisposable
	{
		// To detect redundant calls
		private bool disposed = false;
		#region Properties
		/// <summary>
		/// Gets or sets the name of the validator.
		/// </summary>
		/// <value>The name of the validator.</value>
		public string Name { get; private set; }
		/// <summary>
		/// Gets or sets the filter.
		/// </summary>
		/// <value>The filter.</value>
		public Syvatec.Core.Filters.SyvatecFilter<bool> Filter { get; private set; }
		/// <summary>
		/// Gets the context keys that can switch this validator off.
		/// </summary>
		/// <value>The context keys.</value>
		public List<string> Context { get; private set; }
		/// <summary>
		/// Gets the priority of this validator
		/// </summary>
		/// <value>The priority of execution of this validator.</value>
		public int Priority { get { return 1; } }
		#endregion
		#region Constructor
		/// <summary>
		/// Initializes a new instance of the <see cref="Syvatec.Core.Validators.RequiredValidator"/> class.
		/// </summary>
		/// <param name="name">Name of the field.</param >
		/// <param name="filter">Filter.</param>
		/// <param name="context">Context keys.</param>
		public RequiredValidator(string name, Syvatec.Core.Filters.SyvatecFilter<bool> filter, List<string> context)
		{
			Name = name;
			Filter = filter;
			Context = context;
		}
		#endregion
		#region Methods
		/// <summary>
		/// Validate the specified values.
		/// </summary>
		/// <returns>The validate.</returns>
		/// <param name="values">Values.</param>
		private bool Validate(DynamicObject values)
		{
			// Same switch-off rule as the pattern check: "disabled" or "hidden" skips it, and a
			// false bool under any other key skips it.
			foreach (string context in Context)
			{
				if (context == "disabled" || context == "hidden")
				{
					return true;
				}
                if (values[context] != null)
				{
					if (!(bool)values[context])
					{
						return true;
					}
				}
			}
			// The filter's bool value decides whether the field is required at all; false lets any
			// value pass.
			if (!(bool)Filter)
				return true;
			// A required field fails when its entry is missing or null.
			if (values[Name] == null)
				return false;
			// Text must be non-empty and an array must hold at least one element.
			if (values[Name] is string)
			{
				return !string.IsNullOrEmpty(values[Name] as string);
			}
			if (values[Name] is object[])
			{
				return (values[Name] as object[]).Length != 0;
			}
			var t = values[Name]?.GetType();
			if (t != null && t.IsByRef)
			{
				return values[Name] != null;
			}
			// A nested object with an "id" needs that id to be non-empty text; a non-string id
			// counts as empty. Without an "id" it passes.
			if (values[Name] is DynamicObject)
			{
				var dictionary = (values[Name] as DynamicObject);
				if (dictionary.ContainsKey("id"))
				{
					return !string.IsNullOrEmpty(dictionary["id"] as string);
				}
			}
			// Any other non-null value passes, including 0 and false.
			return true;
		}
		/// <summary>
		/// Validate the specified values and out an error message.
		/// </summary>
		/// <returns>true if succeed, false otherwise.</returns>
		/// <param name="values">Values.</param>
		/// <param name="error">Error message.</param>
		public bool Validate(DynamicObject values, out string error)
		{
			error = string.Empty;
			var isValid = Validate(values);
			// The error text is always "Required".
			if (!isValid)
				error = string.Format("Required", Name);
			return isValid;
		}
		#region IDisposable implementation
		/// <summary>
		/// Dispose the specified disposing.
		/// </summary>
		/// <param name="disposing">If set to <c>true</c> managed resources are disposed as well.</param>
		protected virtual void Dispose(bool disposing)
		{
			if (!disposed)
			{
				// If disposing equals true, dispose all managed
				// and unmanaged resources.
				if (disposing)
				{
					Filter?.Dispose();
				}
				Name = null;
				Filter = null;

				// Note disposing has been done.
				disposed = true;
			}
		}
		public virtual void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		// Use C# destructor syntax for finalization code.
		// This destructor will run only if the Dispose method
		// does not get called.
		~RequiredValidator()
		{
			Dispose(false);
		}
		#endregion
		#endregion
	}
}
