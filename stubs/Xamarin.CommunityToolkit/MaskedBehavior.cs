// Stand-in for Xamarin.CommunityToolkit's MaskedBehavior (the library is not served): each 'X' in
// Mask takes one character of the entry's text, other mask characters are put in as they are, and
// text beyond the mask is cut off.
using System.Linq;
using System.Text;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Behaviors
{
    public class MaskedBehavior : Behavior<Entry>
    {
        public static readonly BindableProperty MaskProperty =
            BindableProperty.Create(nameof(Mask), typeof(string), typeof(MaskedBehavior));

        public string Mask
        {
            get => (string)GetValue(MaskProperty);
            set => SetValue(MaskProperty, value);
        }

        protected override void OnAttachedTo(Entry bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.TextChanged += OnTextChanged;
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            bindable.TextChanged -= OnTextChanged;
            base.OnDetachingFrom(bindable);
        }

        void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            var entry = (Entry)sender;
            var masked = Apply(e.NewTextValue);
            if (masked != e.NewTextValue)
                entry.Text = masked;
        }

        string Apply(string text)
        {
            if (string.IsNullOrEmpty(Mask) || string.IsNullOrEmpty(text))
                return text;

            // The literals are taken out first, so text that already holds them is masked again the same way.
            var input = new string(text.Where(c => c == 'X' || Mask.IndexOf(c) < 0).ToArray());
            var result = new StringBuilder();
            var next = 0;
            foreach (var m in Mask)
            {
                if (next == input.Length)
                    break;
                result.Append(m == 'X' ? input[next++] : m);
            }
            return result.ToString();
        }
    }
}
