using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Syvatec.Core.Filters;
using Syvatec.Core.Interfaces;
using Syvatec.Core.ViewModels;
namespace Syvatec.Core.Validators
{
	/// <summary>
	/// RegEx(Regular Expression) validator.
	/// </summary>
	public class RegExValidator : IValidator<string>, IFilterValidator, IDisposable
	{
		#region Fields
		private Dictionary<string, Regex> _regex = new Dictionary<string, Regex>();
		#endregion
		// To detect redundant calls
		private bool disposed = false;
		#region Properties
		/// <summary>
		/// Gets or sets the name of the validator.
		/// </summary>
		/// <value>The name of the validator.</value>
		public string Name { get; private set; }
		/// <summary>
		/// Gets or sets the error message.
		/// </summary>
		/// <value>The error message.</value>
		public string ErrorMessage { get; set; }
		/// <summary>
		/// Gets or sets the filter.
		/// </summary>
		/// <value>The filter.</value>
		public SyvatecFilter<string> Filter { get; private set; }
		/// <summary>
		/// Gets the context keys that can switch this validator off.
		/// </summary>
		/// <value>The context keys.</value>
		public List<string> Context { get; private set; }
		/// <summary>
		/// Gets the priority of this validator
		/// </summary>
		/// <value>The priority of execution of this validator.</value>
		public int Priority { get { return 2; } }
		#endregion
		#region Constructor
		/// <summary>
		/// Initializes a new instance of the <see cref="Syvatec.Core.Validators.RegExValidator"/> class.
		/// </summary>
		/// <param name="name">Name of the field.</param >
		/// <param name="filter">Filter.</param>
		/// <param name="regextext">Error message.</param>
		/// <param name="context">Context keys.</param>
		public RegExValidator(string name, SyvatecFilter<string> filter, string regextext, List<string> context)
		{
			Name = name;
			Filter = filter;
			ErrorMessage = regextext;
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

			// Any context key named "disabled" or "hidden" switches the check off outright. Any
			// other key is read from values: false switches it off, while a missing or null entry
			// leaves it on.
			foreach (string context in Context)
			{
				if (context == "disabled" || context == "hidden")
				{
					return true;
				}

				if (values[context] != null)
				{
					// A non-null entry under a context key must be a bool, or this cast throws.
					if (!(bool)values[context])
					{
						return true;
					}
				}
			}


			var value = values[Name] as string;

			// Empty, missing and non-string values pass; this check only judges text that is
			// present.
			if (string.IsNullOrEmpty(value))
				return true;


			// The filter's text, stripped of leading and trailing slashes, is both the pattern and
			// its cache key, e.g. "/^[0-9]+$/" becomes "^[0-9]+$".
			var key = Filter.ToString().Trim('/');

			// Each pattern is built once per validator and reused; an invalid pattern throws here
			// on first use.
			if (!_regex.ContainsKey(key))
			{
				_regex.Add(key, new Regex(key, RegexOptions.CultureInvariant));
			}

			return _regex[key].IsMatch(value);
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
			if (!isValid)
				error = ErrorMessage;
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
					_regex?.Clear();
					Filter?.Dispose();
				}

				// Fields are cleared on the finalizer path as well.
				_regex = null;
				Name = null;
				ErrorMessage = null;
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
		~RegExValidator()
		{
			Dispose(false);
		}
		#endregion
		#endregion
	}
}
