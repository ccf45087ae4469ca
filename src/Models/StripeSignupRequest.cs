/*
 * Holds a customer's name and email with card number, expiry year, expiry month and CVC, all as
 * strings that raise a change notice when they change. ToString shows CustomerName, and DeepCopy
 * returns JsonSerializeClass.DeepCopy.Clone's result.
 */
using Ixviro.Common;

namespace Ixviro.Models
{
    public class StripeSignupRequest : BindableBase
    {
        private string _CustomerName;
        private string _CustomerEmail;
        /// <summary>
        /// Card values are strings, so leading zeros such as a month of 04 are kept as typed; no
        /// setter checks format, length or emptiness.
        /// </summary>
        private string _CardNumber;
        private string _CardExpYear;
        private string _CardExpMonth;
        private string _CardCvc;

        public string CustomerName
        {
            get { return _CustomerName; }
            set
            {
                if (_CustomerName != value)
                {
                    _CustomerName = value;
                    OnPropertyChanged(nameof(CustomerName));
                }
            }
        }
        public string CustomerEmail
        {
            get { return _CustomerEmail; }
            set
            {
                if (_CustomerEmail != value)
                {
                    _CustomerEmail = value;
                    OnPropertyChanged(nameof(CustomerEmail));
                }
            }
        }
        /// <summary>
        /// Comparison is by text: re-entering the same number raises nothing, while null and empty
        /// count as different values.
        /// </summary>
        public string CardNumber
        {
            get { return _CardNumber; }
            set
            {
                if (_CardNumber != value)
                {
                    _CardNumber = value;
                    OnPropertyChanged(nameof(CardNumber));
                }
            }
        }
        public string CardExpYear
        {
            get { return _CardExpYear; }
            set
            {
                if (_CardExpYear != value)
                {
                    _CardExpYear = value;
                    OnPropertyChanged(nameof(CardExpYear));
                }
            }
        }
        public string CardExpMonth
        {
            get { return _CardExpMonth; }
            set
            {
                if (_CardExpMonth != value)
                {
                    _CardExpMonth = value;
                    OnPropertyChanged(nameof(CardExpMonth));
                }
            }
        }
        public string CardCvc
        {
            get { return _CardCvc; }
            set
            {
                if (_CardCvc != value)
                {
                    _CardCvc = value;
                    OnPropertyChanged(nameof(CardCvc));
                }
            }
        }

        /// <summary>
        /// Returns CustomerName, which is null until set.
        /// </summary>
        public override string ToString()
        {
            return CustomerName;
        }
        /// <summary>
        /// Returns JsonSerializeClass.DeepCopy.Clone's result for this object, typed as
        /// StripeSignupRequest.
        /// </summary>
        public StripeSignupRequest DeepCopy()
        {
            return JsonSerializeClass.DeepCopy.Clone(this);
        }
    }
}
