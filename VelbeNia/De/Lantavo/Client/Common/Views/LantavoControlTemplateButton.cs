/*
 * Button that carries two display strings, plus a control template with a width and height for
 * showing it in a viewbox, all as dependency properties so they can be bound and styled. The class
 * only stores these values and draws none of them itself.
 */
using System.Windows;
using System.Windows.Controls;

namespace De.Lantavo.Client.Common.Views
{
	/// <summary>
	/// A button that can display text and a template shown in a viewbox.
	/// </summary>
	public class LantavoControlTemplateButton:Button
	{
		/// <summary>
		/// Passed to Register below, so the registered name, the constant and the wrapper property
		/// all stay the same.
		/// </summary>
		public const string DisplayStringPropertyName= "DisplayString";
		/// <summary>
		/// Identifies the DisplayString dependency property.
		/// </summary>
		public static readonly DependencyProperty DisplayStringProperty= DependencyProperty.Register
		(
			LantavoControlTemplateButton.DisplayStringPropertyName,
			typeof( System.String),
			typeof( LantavoControlTemplateButton),
			null
		);

		/// <summary>
		/// The wrappers only call GetValue and SetValue; bindings and styles set the property
		/// directly, so any logic added here would be skipped for them.
		/// </summary>
		public string DisplayString
		{
			get
			{
				return (System.String)this.GetValue( LantavoControlTemplateButton.DisplayStringProperty);
			}
			set
			{
				this.SetValue( LantavoControlTemplateButton.DisplayStringProperty, value);
			}
		}

		/// <summary>
		/// Identifies the SubDisplayString dependency property.
		/// </summary>
		public const string SubDisplayStringPropertyName= "SubDisplayString";
		/// <summary>
		/// Registered with null metadata, so the default value is null, as for the other
		/// reference-typed properties here.
		/// </summary>
		public static readonly DependencyProperty SubDisplayStringProperty= DependencyProperty.Register( LantavoControlTemplateButton.SubDisplayStringPropertyName, typeof( System.String), typeof( LantavoControlTemplateButton), null);

		public string SubDisplayString
		{
			get
			{
				return (System.String)this.GetValue( LantavoControlTemplateButton.SubDisplayStringProperty);
			}
			set
			{
				this.SetValue( LantavoControlTemplateButton.SubDisplayStringProperty, value);
			}
		}

		/// <summary>
		/// Identifies the ViewboxContent dependency property.
		/// </summary>
		public const string ViewboxContentPropertyName= "ViewboxContent";
		/// <summary>
		/// Typed as ControlTemplate, so SetValue rejects any other kind of value with an exception.
		/// </summary>
		public static readonly DependencyProperty ViewboxContentProperty= DependencyProperty.Register( LantavoControlTemplateButton.ViewboxContentPropertyName, typeof( ControlTemplate), typeof( LantavoControlTemplateButton), null);

		public ControlTemplate ViewboxContent
		{
			get
			{
				return (ControlTemplate)this.GetValue( LantavoControlTemplateButton.ViewboxContentProperty);
			}
			set
			{
				this.SetValue( LantavoControlTemplateButton.ViewboxContentProperty, value);
			}
		}

		/// <summary>
		/// Identifies the ViewboxContentWidth dependency property.
		/// </summary>
		public const string ViewboxContentWidthPropertyName= "ViewboxContentWidth";
		/// <summary>
		/// With null metadata a double property defaults to 0.0, so the width and height are zero
		/// until set.
		/// </summary>
		public static readonly DependencyProperty ViewboxContentWidthProperty= DependencyProperty.Register( LantavoControlTemplateButton.ViewboxContentWidthPropertyName, typeof( double), typeof( LantavoControlTemplateButton), null);

		public double ViewboxContentWidth
		{
			get
			{
				// The unboxing cast cannot fail, because the property system keeps the value a
				// double, starting from the 0.0 default.
				return (System.Double)this.GetValue( LantavoControlTemplateButton.ViewboxContentWidthProperty);
			}
			set
			{
				this.SetValue( LantavoControlTemplateButton.ViewboxContentWidthProperty, value);
			}
		}

		/// <summary>
		/// Identifies the ViewboxContentHeight dependency property.
		/// </summary>
		public const string ViewboxContentHeightPropertyName= "ViewboxContentHeight";
		/// <summary>
		/// Same default and type check as the width.
		/// </summary>
		public static readonly DependencyProperty ViewboxContentHeightProperty= DependencyProperty.Register( LantavoControlTemplateButton.ViewboxContentHeightPropertyName, typeof( double), typeof( LantavoControlTemplateButton), null);

		public double ViewboxContentHeight
		{
			get
			{
				return (System.Double)this.GetValue( LantavoControlTemplateButton.ViewboxContentHeightProperty);
			}
			set
			{
				this.SetValue( LantavoControlTemplateButton.ViewboxContentHeightProperty, value);
			}
		}
	}
}
