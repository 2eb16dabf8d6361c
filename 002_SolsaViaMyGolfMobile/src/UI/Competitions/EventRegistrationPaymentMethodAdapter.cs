/*
 * Lists the payment options for an event registration and raises ItemClicked with the tapped card
 * or account. There is one row per payment card, followed by a single row for the member account
 * when one is given. Both row kinds share one item layout and view holder; the view type only
 * decides which data is bound and which event arguments are built.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Android.Views;
using AndroidX.Core.Content;
using AndroidX.RecyclerView.Widget;
using SolsaVia.Core.Entities;
using SolsaVia.Core.Entities.Competitions;
using SolsaVia.Services;

using Android.Content;
using Android.Util;

using Android.Widget;

namespace SolsaVia.MyGolf.Mobile.UI.Competitions
{
    using MemberAccount = SolsaVia.Core.Entities.MemberAccounts.MemberAccount;

    public class EventRegistrationPaymentMethodAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Each run of dots in a card number is replaced with this bullet sequence before the
        /// number is formatted.
        /// </summary>
        private const string Ellipses = "•\u2006•\u2006•\u2006•\u2006";
        private const int PaymentCardViewType = 0;
        private const int MemberAccountViewType = 1;

        public event EventHandler<ItemClickedEventArgs> ItemClicked;

        /// <summary>
        /// Only one of Item and MemberAccount is set, depending on which constructor was used; the
        /// other stays null.
        /// </summary>
        public class ItemClickedEventArgs : System.EventArgs
        {            
            public ItemClickedEventArgs(PaymentCard item)
            {
                Item = item;
            }

            public ItemClickedEventArgs(MemberAccount item)
            {
                MemberAccount = item;
            }

            public PaymentCard Item { get; }
            public MemberAccount MemberAccount { get; }
        }

        private class ItemViewHolder : RecyclerView.ViewHolder
        {
            public ItemViewHolder(View itemView, Action<int> handler)
                : base(itemView)
            {
                // Clicks report the holder's current adapter position; NoPosition, as while a row
                // is being removed, is ignored.
                itemView.Click += (sender, e) => { if (AdapterPosition != RecyclerView.NoPosition) handler(AdapterPosition); };
                HolderText = itemView.FindViewById<TextView>(Resource.Id.holderText);
                PaymentMethodImage = itemView.FindViewById<ImageView>(Resource.Id.paymentMethodImage);
                PaymentMethodText = itemView.FindViewById<TextView>(Resource.Id.paymentMethodText);
            }

            public TextView HolderText { get; }
            public ImageView PaymentMethodImage { get; }
            public TextView PaymentMethodText { get; }
        }

        private readonly IList<PaymentCard> _paymentMethods;
        private readonly MemberAccount _memberAccount;
        /// <summary>
        /// Matches runs of one or more dots, so each run becomes one Ellipses sequence; a number
        /// with no dots is shown unchanged.
        /// </summary>
        private readonly Regex _regex = new Regex(@"\.+");

        public EventRegistrationPaymentMethodAdapter(IList<PaymentCard> paymentMethods, MemberAccount memberAccount)
        {
            _paymentMethods = paymentMethods;
            _memberAccount = memberAccount;
        }

        public override int GetItemViewType(int position)
        {
            // The cards come first, then the account. For example, 2 cards plus an account makes
            // 3 rows: positions 0 and 1 are cards, and 2 is the account.
            if (position < (_paymentMethods?.Count ?? 0))
            {
                return PaymentCardViewType;
            }

            return MemberAccountViewType;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var ctx = holder.ItemView.Context;
            var vh = (ItemViewHolder)holder;
            var resText = 0;

            if (GetItemViewType(position) == PaymentCardViewType)
            {
                var paymentCard = _paymentMethods[position];

                // resText picks the brand's format string, which takes the masked number as its
                // argument.
                switch (paymentCard.Type)
                {
                    case PaymentCardType.MasterCard:
                        resText = Resource.String.card_mastercard;
                        break;

                    case PaymentCardType.Visa:
                        resText = Resource.String.card_visa;
                        break;

                    case PaymentCardType.AmericanExpress:
                        resText = Resource.String.card_american_express;
                        break;
                }

                vh.HolderText.Text = paymentCard.Holder;
                vh.PaymentMethodText.Text = ctx.GetString(resText, _regex.Replace(paymentCard.Number, Ellipses));
                vh.PaymentMethodImage.SetImageDrawable(ContextCompat.GetDrawable(ctx, Resource.Drawable.circle_accent_2physical));
            }
            else
            {
                vh.PaymentMethodText.Text = $"Pay by {_memberAccount.AccountTypeDescription}";
                vh.HolderText.Text = $"{_memberAccount.DisplayName} Balance: {_memberAccount.AccountBalance}";
                vh.PaymentMethodImage.SetImageDrawable(ContextCompat.GetDrawable(ctx, Resource.Drawable.circle_accent_2physical));

                // Invisible rather than Gone, so the account row hides its image but keeps the
                // image's layout space.
                vh.PaymentMethodImage.Visibility = ViewStates.Invisible;
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var view = LayoutInflater.FromContext(parent.Context).Inflate(Resource.Layout.SimpleItemWithImages, parent, false);
            return new ItemViewHolder(view, OnItemClick);
        }

        /// <summary>
        /// Card count, zero when the list is null, plus one row when an account exists.
        /// </summary>
        public override int ItemCount => (_paymentMethods?.Count ?? 0) + (_memberAccount != null ? 1 : 0);

        private void OnItemClick(int position)
        {
            // The handler is read once, so the null check and the call use the same delegate; card
            // positions raise a card event and all others raise the account event.
            var handler = ItemClicked;
            if (GetItemViewType(position) == PaymentCardViewType && handler != null)
            {
                handler(this, new ItemClickedEventArgs(_paymentMethods[position]));
            }
            else if (handler != null)
            {
                handler(this, new ItemClickedEventArgs(_memberAccount));
            }
        }
    }
}
