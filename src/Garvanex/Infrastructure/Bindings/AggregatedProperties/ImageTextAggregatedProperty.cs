/*
 * Adds a Text and an Image to the aggregated property. Both are derived from the current value
 * through functions supplied by the caller, and both raise change notifications. When the edited
 * objects disagree, so that IsValue is false, the configurable NotValueText and NotValueImage are
 * shown instead. These are refreshed on every value change, including Reset after a Read.
 */
using System;
using System.Drawing;

using Garvanex.Infrastructure.Annotations;
using Garvanex.Infrastructure.Utililities;

namespace Garvanex.Infrastructure.Bindings.AggregatedProperties
{
    public class ImageTextAggregatedProperty<T> : SimpleAggregatedProperty<T>
    {
        private readonly Func<T, Image> _getImage;
        private readonly Func<T, string> _getText;

        private Image _image;
        private string _text;

        public ImageTextAggregatedProperty(IPropertyWrapper propertyWrapper, Func<T, string> getText,
            Func<T, Image> getImage = null, T @default = default(T))
            : base(propertyWrapper, @default)
        {
            _getText = getText;
            _getImage = getImage;
        }

        [UsedImplicitly]
        public string NotValueText { get; set; }

        [UsedImplicitly]
        public Image NotValueImage { get; set; }

        public Image Image
        {
            get { return _image; }
            private set { SetProperty(ref _image, value, "Image"); }
        }

        public string Text
        {
            get { return _text; }
            private set { SetProperty(ref _text, value, "Text"); }
        }

        /// <summary>
        /// The base class calls this after every SetValue, so Text and Image always follow Value.
        /// Changing NotValueText or NotValueImage on its own does not refresh them until the next
        /// value change.
        /// </summary>
        protected override void OnValueChanged()
        {
            if (IsValue)
            {
                Text = _getText(Value);
                // Without an image function, Image is left as it was while a value is present.
                if (_getImage != null)
                {
                    Image = _getImage(Value);
                }
            }
            else
            {
                Text = NotValueText;
                Image = NotValueImage;
            }
        }
    }
}
