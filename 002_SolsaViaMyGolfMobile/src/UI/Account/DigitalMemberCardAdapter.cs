/*
 * Pages through the clubs of a player profile, one card fragment per club. Each card shows the
 * member's name, club name, category, member number and, when present, a code image decoded from
 * base64. The adapter hands each page its data as strings in the fragment's argument bundle, with
 * the club record serialized to JSON. The fragment reads the bundle back in OnCreateView.
 */
using System;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using Newtonsoft.Json;
using SolsaVia.Core.Entities;

namespace SolsaVia.MyGolf.Mobile.UI.Account
{
    /// <summary>
    /// One digital membership card per club of the profile: member name, club, category, member
    /// number and the code image the club issues.
    /// </summary>
    public class DigitalMemberCardAdapter : FragmentStatePagerAdapter
    {
        private readonly PlayerProfile _profile;

        public DigitalMemberCardAdapter(FragmentManager fragmentManager, PlayerProfile profile)
            : base(fragmentManager)
        {
            _profile = profile;
        }

        /// <summary>
        /// No profile or no club list gives zero pages.
        /// </summary>
        public override int Count => _profile?.Clubs?.Count ?? 0;

        public override Fragment GetItem(int position)
        {
            var arguments = new Bundle();
            arguments.PutString(CardFragment.NameKey, _profile.Name);
            // The club record travels as JSON because a bundle holds simple values. The argument
            // bundle is also what the fragment is rebuilt from when the system recreates it.
            arguments.PutString(CardFragment.ClubKey, JsonConvert.SerializeObject(_profile.Clubs[position]));
            return new CardFragment { Arguments = arguments };
        }

        public class CardFragment : Fragment
        {
            internal const string NameKey = "solsavia.name";
            internal const string ClubKey = "solsavia.club";

            public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
            {
                var view = inflater.Inflate(Resource.Layout.item_digital_member_card, container, false);
                var club = JsonConvert.DeserializeObject<PlayerProfile.ClubMembershipRec>(Arguments.GetString(ClubKey));

                view.FindViewById<TextView>(Resource.Id.text_dmc_name).Text = Arguments.GetString(NameKey);
                view.FindViewById<TextView>(Resource.Id.text_dmc_club).Text = club.ClubName;
                view.FindViewById<TextView>(Resource.Id.text_dmc_category).Text = club.Category;
                view.FindViewById<TextView>(Resource.Id.text_dmc_number).Text = club.MemberNumber;
                // Without image data the image view keeps whatever its layout sets.
                if (!string.IsNullOrEmpty(club.MemberCodeImageBase64))
                {
                    // The base64 text becomes bytes, which BitmapFactory decodes into the shown
                    // bitmap.
                    var image = Convert.FromBase64String(club.MemberCodeImageBase64);
                    view.FindViewById<ImageView>(Resource.Id.image_dmc_code).SetImageBitmap(BitmapFactory.DecodeByteArray(image, 0, image.Length));
                }

                return view;
            }
        }
    }
}
