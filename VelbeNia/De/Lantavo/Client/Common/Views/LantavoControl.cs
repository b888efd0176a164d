/*
 * Base user control that, once loaded, hands a view model that provides dirty issues to the
 * nearest enclosing handler control. Registration is retried on every DataContext change until it
 * succeeds, and after that the change handler is removed, so it happens once.
 */
#region Using Directives

using System;
using System.Windows;
using System.Windows.Controls;

using De.Lantavo.Common;
using De.Lantavo.Client.XamlTools;
using De.Lantavo.Client.XamlTools.ViewModels;

#endregion // Using Directives

namespace De.Lantavo.Client.Common.Views
{
	public class LantavoControl: UserControl
	{
		/// <summary>
		/// Guards against Loaded firing again, for instance after the control is re-parented, so
		/// the change handler is attached only once.
		/// </summary>
		private Boolean _loaded;

		public LantavoControl()
		{
			_loaded= false;

			this.Loaded+= new RoutedEventHandler( this.This_Loaded);
		}

		private void RegisterDirtyIssuesProvider()
		{
			ILantavoDirtyIssuesProvider lantavoDirtyIssuesProvider= this.DataContext as ILantavoDirtyIssuesProvider;
			if( lantavoDirtyIssuesProvider != null)
			{
				// Registration needs both an ILantavoDirtyIssuesProvider DataContext and an
				// ILantavoDirtyIssuesHandler ancestor. Without the ancestor, only a warning is
				// traced.
				ILantavoDirtyIssuesHandler lantavoDirtyIssuesHandler= this.GetAncestor<ILantavoDirtyIssuesHandler>( false);
				if( lantavoDirtyIssuesHandler != null)
				{
					// Removing a freshly built delegate works because delegates compare by target
					// and method; later DataContext changes no longer register.
					this.DataContextChanged-= new DependencyPropertyChangedEventHandler( this.This_DataContextChanged);
					lantavoDirtyIssuesHandler.RegisterDirtyIssuesProvider( lantavoDirtyIssuesProvider);

					// The provider is registered either way; this type check only adds a warning.
					if( lantavoDirtyIssuesProvider is LantavoControlViewModel == false)
					{
						LantavoTracer.TraceWarning( "{0} derives from {1}; hence its ViewModel should derive from {2}, but {3} doesn't.",
							this.GetType().Name, "LantavoControl", "LantavoControlViewModel", this.DataContext.GetTypeRepresentation());
					}
				}
				else
				{
					LantavoTracer.TraceWarning( "{0} control has {1} DataContext but is not within {2} control.", this.GetType().Name, "ILantavoDirtyIssuesProvider", "ILantavoDirtyIssuesHandler");
				}
			}
		}

		#region Event Handling Methods

		private void This_Loaded( Object sender, RoutedEventArgs e)
		{
			if( !_loaded)
			{
				_loaded= true;

				// Subscribed only after the first load; the direct call below covers the
				// DataContext already set by then.
				this.DataContextChanged+= new DependencyPropertyChangedEventHandler( this.This_DataContextChanged);

				this.RegisterDirtyIssuesProvider();
			}
		}

		private void This_DataContextChanged( Object sender, DependencyPropertyChangedEventArgs e)
		{
			this.RegisterDirtyIssuesProvider();
		}
		#endregion // Event Handling Methods
	}
}
