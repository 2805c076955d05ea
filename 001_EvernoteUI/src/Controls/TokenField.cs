/*
 * A templated control that shows a single string both in a TextBlock named "tokenText" and in a
 * tooltip TextBlock named "tokenToolTip". The TokenText setter writes to both parts when a
 * template exists, and OnApplyTemplate writes the stored value again, which covers text given to
 * the constructor before any template was applied. A part that is missing from the template is
 * skipped.
 */
using System.Windows;
using System.Windows.Controls;

namespace Evernote.UI.Controls
{
    public class TokenField : Control
    {
        #region Private Variables

        private string _tokenText;

        #endregion 
    
        #region Properties

        public string TokenText
        {
            get { return _tokenText; }
            set 
            { 
                _tokenText = value;
                // Before a template is assigned, the value is only stored; OnApplyTemplate pushes
                // it into the parts later.
                if (Template == null)
                    return;
                var tokenText = (TextBlock)Template.FindName("tokenText", this);
                var tooltipText = (TextBlock)Template.FindName("tokenToolTip", this);
                if (tokenText != null)
                    tokenText.Text = _tokenText;
                if (tooltipText != null)
                    tooltipText.Text = _tokenText;
            }
        }

        #endregion
      

        #region Constructors

        public TokenField()
        {

        }

        public TokenField(string tokenText)
        {
            _tokenText = tokenText;
        }

        /// <summary>
        /// Makes the control look up its default style by its own type, so its template comes from
        /// the theme style keyed to TokenField.
        /// </summary>
        static TokenField()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TokenField),
               new FrameworkPropertyMetadata(typeof(TokenField)));
        }

        #endregion

        #region Override

        public override void OnApplyTemplate()
        {
            var tokenText = (TextBlock)Template.FindName("tokenText", this);
            var tooltipText = (TextBlock)Template.FindName("tokenToolTip", this);
            if (tokenText != null)
                tokenText.Text = _tokenText;
            if (tooltipText != null)
                tooltipText.Text = _tokenText;
        }

        #endregion 
    }
}
