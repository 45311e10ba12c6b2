using System.Windows.Controls;

namespace EPaymentsBELSAZOClient.Controls
{
    /// <summary>
    /// The text block that shows the onboarding instructions.
    /// </summary>
    public class SelectableTextBlock : TextBlock
    {
    }
}
