/*
 * Shows the payment choices on the top-up confirmation list: a row for a stored card when one is
 * given, then a row to pay with a new card. OnCreateViewHolder picks each row's layout by view
 * type, OnBindViewHolder fills the stored-card row from the card, and each holder's click calls
 * OnItemClicked with the holder's position and a save flag. OnItemClicked turns these into
 * ItemClickedEventArgs and raises ItemClicked. The card is fixed at construction, so the row count
 * and view types stay the same for an adapter instance.
 */
using System;
using System.Text.RegularExpressions;
using Android.Content.Res;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.RecyclerView.Widget;
using SolsaVia.Core.Entities;

namespace SolsaVia.MyGolf.Mobile.UI.MemberAccount
{
    public class TopUpConfirmAmountsAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Replaces each run of dots in the card number: four bullets, each followed by a
        /// six-per-em space.
        /// </summary>
        const string Ellipses = "•\u2006•\u2006•\u2006•\u2006";
        
        const int PaymentCardViewType = 0;
        const int NewPaymentMethodViewType = 1;
        
        readonly PaymentCard _storedPaymentCard;

        /// <summary>
        /// Matches runs of one or more dots, so a number like "....1234" has one match and becomes
        /// a single Ellipses followed by 1234.
        /// </summary>
        readonly Regex _regex = new Regex(@"\.+");

        /// <summary>
        /// Raised by OnItemClicked for either row; the null-conditional invoke lets it have no
        /// handlers.
        /// </summary>
        public EventHandler<ItemClickedEventArgs> ItemClicked;
        
        public TopUpConfirmAmountsAdapter(PaymentCard paymentCard)
        {
            _storedPaymentCard = paymentCard;
        }
        
        /// <summary>
        /// With no stored card, the only row (position 0) is the new-card row; with a card,
        /// position 0 is the card and position 1 the new-card row.
        /// </summary>
        public override int GetItemViewType(int position)
        {
            if (_storedPaymentCard == null)
            {
                return NewPaymentMethodViewType;
            }

            return position == 0 ? PaymentCardViewType : NewPaymentMethodViewType;
        }

        /// <summary>
        /// Must agree with GetItemViewType: one new-card row, plus the stored-card row when a card
        /// was given.
        /// </summary>
        public override int ItemCount => _storedPaymentCard == null ? 1 : 2;

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var context = holder.ItemView.Context;
            
            // This branch is reached only when _storedPaymentCard is non-null, and the cast
            // matches the holder type OnCreateViewHolder built for this view type.
            if (GetItemViewType(position) == PaymentCardViewType)
            {
                var cardHolder = (StoredCardViewHolder)holder;

                int resourceId;

                // Card types with no case here fall back to the generic card string.
                switch (_storedPaymentCard.Type)
                {
                    case PaymentCardType.MasterCard:
                        resourceId = Resource.String.MasterCardWord;
                        break;
                    case PaymentCardType.Visa:
                        resourceId = Resource.String.VisaWord;
                        break;
                    case PaymentCardType.AmericanExpress:
                        resourceId = Resource.String.AmericanExpressWord;
                        break;
                    case PaymentCardType.EPS:
                        resourceId = Resource.String.EPAYMENTWord;
                        break;
                    default:
                        resourceId = Resource.String.CreditOrDebitCard;
                        break;
                }
                
                cardHolder.HolderText.Text = _storedPaymentCard.Holder;
                // The masked number is passed as the format argument of the chosen string
                // resource.
                cardHolder.PaymentMethodText.Text = context.GetString(resourceId, _regex.Replace(_storedPaymentCard.Number, Ellipses));
                cardHolder.PaymentMethodImage.SetImageDrawable(ContextCompat.GetDrawable(context, Resource.Drawable.ic_selectcard_payment));
            }
            else
            {
                // The new-card row takes nothing from the card, so nothing is set on it here.
                var newCardHolder = (PayWithNewCardViewHolder)holder;
            }
        }
        
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var inflater = LayoutInflater.FromContext(parent.Context);

            if (viewType == PaymentCardViewType)
            {
                return new StoredCardViewHolder(inflater.Inflate(Resource.Layout.item_stored_card, parent, false), OnItemClicked);
            }

            return new PayWithNewCardViewHolder(inflater.Inflate(Resource.Layout.item_pay_with_new_card, parent, false), OnItemClicked);
        }
        
        /// <summary>
        /// A stored-card click always reports UseStoredCard true and SaveNewCard false, ignoring
        /// the flag passed in; a new-card click reports UseStoredCard false and passes the checkbox
        /// state through.
        /// </summary>
        void OnItemClicked(int position, bool saveNewCard)
        {
            var viewType = GetItemViewType(position);
            
            var eventArgs = new ItemClickedEventArgs
            {
                UseStoredCard = false,
                SaveNewCard = saveNewCard
            };

            if (viewType == PaymentCardViewType)
            {
                eventArgs.UseStoredCard = true;
                eventArgs.SaveNewCard = false;
            }
            
            ItemClicked?.Invoke(this, eventArgs);
        }
        
        /// <summary>
        /// In what OnItemClicked sends, at most one of the two flags is true.
        /// </summary>
        public class ItemClickedEventArgs : EventArgs
        {
            public bool SaveNewCard { get; set; }
            
            public bool UseStoredCard { get; set; }
        }
        
        class StoredCardViewHolder : RecyclerView.ViewHolder
        {
            public StoredCardViewHolder(View itemView, Action<int, bool> clickHandler) : base(itemView)
            {
                // The stored-card row never asks to save a card, so it always passes false.
                itemView.Click += (sender, e) => clickHandler(AdapterPosition, false);
                
                HolderText = itemView.FindViewById<TextView>(Resource.Id.textViewHolderName);
                PaymentMethodImage = itemView.FindViewById<ImageView>(Resource.Id.imageViewPaymentCard);
                PaymentMethodText = itemView.FindViewById<TextView>(Resource.Id.textViewPaywithPreviousCard);
            }
            
            public TextView HolderText { get; }
            
            public ImageView PaymentMethodImage { get; }
            
            public TextView PaymentMethodText { get; }
        }
        
        class PayWithNewCardViewHolder : RecyclerView.ViewHolder
        {
            public PayWithNewCardViewHolder(View itemView, Action<int, bool> clickHandler) : base(itemView)
            {
                // The checkbox is read when the click happens, not when the holder is built; the
                // property is assigned just below, before any click can run this lambda.
                itemView.Click += (sender, e) => clickHandler(AdapterPosition, SaveNewCardCheckBox.Checked);
                
                PayWithNewCardTextView = itemView.FindViewById<TextView>(Resource.Id.textViewPaywithPreviousCard);
                SaveNewCardCheckBox = itemView.FindViewById<CheckBox>(Resource.Id.cbAcceptRules);
            }
            
            public TextView PayWithNewCardTextView { get; }
            
            public CheckBox SaveNewCardCheckBox { get; }
        }
    }
}
