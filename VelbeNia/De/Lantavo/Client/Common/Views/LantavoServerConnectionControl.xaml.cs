using De.Lantavo.Client.XamlTools;
using System;
using System.Windows;
using System.Windows.Controls;

namespace De.Lantavo.Client.Common.Views
{
    public partial class LantavoServerConnectionControl : LantavoControl
    {
        /// <summary>
        /// Backing field for IsOfflineButtonVisible. Unlike the other properties here, it can be a
        /// binding or style target.
        /// </summary>
        public static readonly DependencyProperty IsOfflineButtonVisibleProperty = VelbeNia.RegisterDependencyProperty<LantavoServerConnectionControl, Boolean>(
            (x => x.IsOfflineButtonVisible), false, true);
        public LantavoServerConnectionControl() : base()
        {
            InitializeComponent();

        }

        /// <summary>
        /// Gets or sets the visibility of the buttons
        /// </summary>
        public Visibility ButtonVisibility
        {
            // These wrappers are plain CLR properties that forward to named elements, so they
            // cannot be bound or styled.
            get { return this.pnlConnectionActions.Visibility; }
            set { this.pnlConnectionActions.Visibility = value; }
        }

        /// <summary>
        /// Gets or sets the orientation of the buttons
        /// </summary>
        public Orientation ButtonOrientation
        {
            get { return this.pnlConnectionActions.Orientation; }
            set { this.pnlConnectionActions.Orientation = value; }
        }

        /// <summary>
        /// Gets or sets the orientation of the control
        /// </summary>
        public Orientation ControlOrientation
        {
            get { return this.stpConnection.Orientation; }
            set { this.stpConnection.Orientation = value; }
        }

        /// <summary>
        /// Gets or sets the visibility of the button texts
        /// </summary>
        public Visibility ButtonTextVisibility
        {
            // The getter reads only the add text, but the setter writes both texts, so the two
            // stay equal unless changed elsewhere.
            get { return this.txtAddConnection.Visibility; }
            set 
            {
                this.txtAddConnection.Visibility = value;
                this.txtEditConnection.Visibility = value;
            }
        }

        public bool IsOfflineButtonVisible
        {
            get { return (Boolean)this.GetValue(IsOfflineButtonVisibleProperty); }
            set { this.SetValue(IsOfflineButtonVisibleProperty, value); }
        }
    }
}
