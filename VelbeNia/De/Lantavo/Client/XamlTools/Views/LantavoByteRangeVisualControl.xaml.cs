/*
 * Shows one toggle button per number in buttonsControl and checks the ones in the selected range,
 * which runs from StartValue to EndValue shifted into the block given by SelectedBlock. The number
 * list is built from Minimum up to ByteCount times BlockCount on Loaded only, so later changes to
 * those values don't rebuild it. Changes to StartValue, EndValue or SelectedBlock after loading,
 * the Loaded event and each toggle button's own Loaded event all rerun the same check pass. That
 * pass finds each button by walking the visual tree of its generated container.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Controls.Primitives;

using De.Lantavo.Client.XamlTools.Tools;

namespace De.Lantavo.Client.XamlTools.Views
{
    /// <summary>
    /// Interaction logic for LantavoByteRangeVisualControl.xaml
    /// </summary>
    public partial class LantavoByteRangeVisualControl : UserControl
    {
        /// <summary>
        /// StartValue, EndValue and SelectedBlock share one change callback that recomputes the
        /// checked buttons.
        /// </summary>
        public static readonly DependencyProperty StartValueProperty = VelbeNia.RegisterDependencyProperty<LantavoByteRangeVisualControl, int>(x => x.StartValue, 0, true, OnStartOrEndValueChanged);
        public static readonly DependencyProperty EndValueProperty = VelbeNia.RegisterDependencyProperty<LantavoByteRangeVisualControl, int>(x => x.EndValue, 0, true, OnStartOrEndValueChanged);
        public static readonly DependencyProperty BlockCountProperty = VelbeNia.RegisterDependencyProperty<LantavoByteRangeVisualControl, int>(x => x.BlockCount, 0);
        public static readonly DependencyProperty SectorCountProperty = VelbeNia.RegisterDependencyProperty<LantavoByteRangeVisualControl, int>(x => x.SectorCount, 0);
        public static readonly DependencyProperty ByteCountProperty = VelbeNia.RegisterDependencyProperty<LantavoByteRangeVisualControl, int>(x => x.ByteCount, 0);
        public static readonly DependencyProperty SelectedBlockProperty = VelbeNia.RegisterDependencyProperty<LantavoByteRangeVisualControl, int>(x => x.SelectedBlock, 0, true, OnStartOrEndValueChanged);
        public static readonly DependencyProperty MinimumProperty = VelbeNia.RegisterDependencyProperty<LantavoByteRangeVisualControl, int>(x => x.Minimum, 0);
        public static readonly DependencyProperty MaximumProperty = VelbeNia.RegisterDependencyProperty<LantavoByteRangeVisualControl, int>(x => x.Maximum, 63);


        public LantavoByteRangeVisualControl()
        {
            this.InitializeComponent();
            this.Loaded += OnLoaded;
        }

        public int StartValue
        {
            get
            {
                return (int)GetValue(StartValueProperty);
            }
            set
            {
                SetValue(StartValueProperty, value);
            }
        }

        public int EndValue
        {
            get
            {
                return (int)GetValue(EndValueProperty);
            }
            set
            {
                SetValue(EndValueProperty, value);
            }
        }

        public int BlockCount
        {
            get
            {
                return (int)GetValue(BlockCountProperty);
            }
            set
            {
                SetValue(BlockCountProperty, value);
            }
        }

        public int SectorCount
        {
            get
            {
                return (int)GetValue(SectorCountProperty);
            }
            set
            {
                SetValue(SectorCountProperty, value);
            }        
        }

        public int ByteCount
        {
            get
            {
                return (int)GetValue(ByteCountProperty);
            }
            set
            {
                SetValue(ByteCountProperty, value);
            }
        }

        public int SelectedBlock
        {
            get
            {
                return (int)GetValue(SelectedBlockProperty);
            }
            set
            {
                SetValue(SelectedBlockProperty, value);
            }        
        }

        public int Minimum
        {
            get
            {
                return (int)GetValue(MinimumProperty);
            }
            set
            {
                SetValue(MinimumProperty, value);
            }
        }

        public int Maximum
        {
            get
            {
                return (int)GetValue(MaximumProperty);
            }
            set
            {
                SetValue(MaximumProperty, value);
            }
        }

        /// <summary>
        /// Depth-first search that returns parent itself if it is a ToggleButton, otherwise the
        /// first one found among its visual descendants in child order, or null for a null parent
        /// or when none is found.
        /// </summary>
        private static ToggleButton FindToggleButton(DependencyObject parent)
        {
            if (parent == null)
            {
                return null;
            }

            // Check if this object is a ToggleButton
            if (parent is ToggleButton toggleButton)
            {
                return toggleButton;
            }
            else
            {
                // Use VisualTreeHelper to get the children of this object
                int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
                for (int i = 0; i < childrenCount; i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                    ToggleButton foundButton = FindToggleButton(child);
                    if (foundButton != null)
                    {
                        return foundButton;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Does nothing until InitializeButtonNumbers has set the items; items whose containers
        /// aren't generated yet get a null container and are skipped, so ToggleButton_Loaded runs
        /// this pass again as buttons appear.
        /// </summary>
        private void UpdateButtonCheckedStates()
        {
            if (this.buttonsControl.ItemsSource == null) return;

            foreach (var item in this.buttonsControl.Items)
            {
                if (item is int number)
                {
                    // Get the container for this item
                    var container = this.buttonsControl.ItemContainerGenerator.ContainerFromItem(item) as FrameworkElement;

                    // Find the ToggleButton within the container
                    var toggleButton = FindToggleButton(container);

                    if (toggleButton != null)
                    {
                        // Set IsChecked based on the number's relation to StartValue and EndValue
                        toggleButton.IsChecked = (number >= (StartValue + SelectedBlock * ByteCount) && number <= EndValue + (SelectedBlock * ByteCount));
                    }
                }
            }
        }


        /// <summary>
        /// Example: Minimum 0, ByteCount 16 and BlockCount 4 give the numbers 0 to 63; when
        /// ByteCount times BlockCount is not above Minimum the list is empty and no buttons appear.
        /// </summary>
        private void InitializeButtonNumbers()
        {
            List<int> numbers = new List<int>();
            for (int i = Minimum; i < ByteCount*BlockCount; i++)
            {
                numbers.Add(i);
            }

            this.buttonsControl.ItemsSource = numbers;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            InitializeButtonNumbers();
            UpdateButtonCheckedStates();
        }

        private static void OnStartOrEndValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Before loading there are no buttons to update, and OnLoaded does the first pass.
            if (d is LantavoByteRangeVisualControl control && control.IsLoaded)
            {
                control.UpdateButtonCheckedStates();
            }
        }

        private void ToggleButton_Loaded(object sender, RoutedEventArgs e)
        {
            // Ensure checked states are updated when a button is loaded
            UpdateButtonCheckedStates();
        }
    }
}
