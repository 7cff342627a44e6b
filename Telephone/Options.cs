using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Telephone
{
    /// <summary>
    /// Применение изменений. The edit windows bind their fields with UpdateSourceTrigger=Explicit,
    /// so an edit reaches its source only when the window commits: these methods push the value
    /// of every bound edit property below the grid into its source.
    /// </summary>
    public static class Options
    {
        /// <summary>
        /// The edit properties whose bindings are committed.
        /// </summary>
        static readonly DependencyProperty[] editProperties = new DependencyProperty[]
        {
            TextBox.TextProperty,
            ToggleButton.IsCheckedProperty,
            Selector.SelectedIndexProperty,
            Selector.SelectedItemProperty,
            Selector.SelectedValueProperty,
            ComboBox.TextProperty,
            RangeBase.ValueProperty
        };

        /// <summary>
        /// Walks the logical tree, which holds the content of every tab of a TabControl, also the
        /// tabs that were never shown (ConfigWindow).
        /// </summary>
        public static void ApplyChangeProperty(DependencyObject element)
        {
            UpdateSource(element);
            foreach (object child in LogicalTreeHelper.GetChildren(element))
            {
                DependencyObject d = child as DependencyObject;
                if (d != null)
                {
                    ApplyChangeProperty(d);
                }
            }
        }

        /// <summary>
        /// The same for EditUserWindow, whose bound fields are children of the grid itself.
        /// </summary>
        public static void ApplyChangeProperty1(Grid grid)
        {
            ApplyChangeProperty(grid);
        }

        /// <summary>
        /// One-way and one-time bindings have nothing to write back and are left alone.
        /// </summary>
        static void UpdateSource(DependencyObject element)
        {
            foreach (DependencyProperty property in editProperties)
            {
                BindingExpression exp = BindingOperations.GetBindingExpression(element, property);
                if (exp != null && exp.ParentBinding.Mode != BindingMode.OneWay && exp.ParentBinding.Mode != BindingMode.OneTime)
                {
                    exp.UpdateSource();
                }
            }
        }
    }
}
