using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace RGBMatrix
{
    /// <summary>
    /// Runs validation rules on demand for a whole visual subtree, which also covers bindings that
    /// were never edited.
    /// </summary>
    public class Validator
    {
        public static bool IsValid(DependencyObject parent)
        {
            // Validate all the bindings on the parent
            bool valid = true;
            LocalValueEnumerator localValues = parent.GetLocalValueEnumerator();
            while (localValues.MoveNext())
            {
                LocalValueEntry entry = localValues.Current;
                // GetBinding is null for a multi or priority binding, which is passed over.
                if (BindingOperations.GetBinding(parent, entry.Property) != null)
                {
                    Binding binding = BindingOperations.GetBinding(parent, entry.Property);
                    foreach (ValidationRule rule in binding.ValidationRules)
                    {
                        // Rules get the current property value and a null culture, so a rule must
                        // not depend on the culture.
                        ValidationResult result = rule.Validate(parent.GetValue(entry.Property), null);
                        // If the validation fails, mark the control as invalid
                        // and continue onto the next check.
                        if (!result.IsValid)
                        {
                            BindingExpression expression = BindingOperations.GetBindingExpression(parent, entry.Property);
                            Validation.MarkInvalid(expression, new ValidationError(rule, expression, result.ErrorContent, null));
                            valid = false;
                        }
                    }
                }
            }

            // Validate all the bindings on the children
            for (int i = 0; i != VisualTreeHelper.GetChildrenCount(parent); ++i)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                // Every child is visited even after a failure, so all invalid controls get marked.
                if (!IsValid(child))
                {
                    valid = false;
                }
            }

            return valid;
        }
    }
}
