/*
 * An Entry behavior that formats typed text against a mask. In the mask, 'X' marks a free
 * character and every other character is a literal inserted at that position. Setting Mask
 * rebuilds the position map, and attaching subscribes to TextChanged, which limits the length and
 * inserts missing literals.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace AppEvrimex.Model
{
    public class Mascara : Behavior<Entry>
    {
        string _mask = string.Empty;
        IDictionary<int, char> _positions;

        public string Mask
        {
            get { return _mask; }
            set
            {
                _mask = value;
                SetPositions();
            }
        }

        protected override void OnAttachedTo(Entry entry)
        {
            entry.TextChanged += OnEntryTextChanged;
            base.OnAttachedTo(entry);
        }

        protected override void OnDetachingFrom(Entry entry)
        {
            entry.TextChanged -= OnEntryTextChanged;
            base.OnDetachingFrom(entry);
        }

        void SetPositions()
        {
            if (string.IsNullOrEmpty(Mask))
            {
                _positions = null;
                return;
            }

            var dict = new Dictionary<int, char>();

            for (var t = 0; t < Mask.Length; t++)
            {
                var c = Mask[t];
                // Only non-'X' characters are stored, keyed by their index. For example, the mask
                // "XX:XX" gives the map {2: ':'}.
                if (c != 'X')
                    dict.Add(t, c);
            }
            _positions = dict;
        }

        void OnEntryTextChanged(object sender, TextChangedEventArgs args)
        {
            var entry = sender as Entry;

            var text = entry.Text;

            if (string.IsNullOrWhiteSpace(text) || _positions == null)
                return;

            // Text longer than the mask loses its last character. Setting Text raises TextChanged
            // again, which reruns the checks.
            if (text.Length > _mask.Length)
            {
                entry.Text = text.Remove(text.Length - 1);
                return;
            }
            foreach (var position in _positions)
            {
                // A literal is inserted only once the text reaches its position. With mask
                // "XX:XX", typing "123" has '3' at index 2, which is not ':', so the text becomes
                // "12:3".
                if (text.Length > position.Key)
                {
                    var val = position.Value.ToString();
                    if (text.Substring(position.Key, 1) != val)
                    {
                        text = text.Insert(position.Key, val);
                    }
                }
                Log.Warning("cat", "Mascara");
            }
            // Assigning only on a change keeps the handler from re-setting identical text.
            if (entry.Text != text)
                entry.Text = text;
        }
    }
}
