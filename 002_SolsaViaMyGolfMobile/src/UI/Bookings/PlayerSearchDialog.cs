/*
 * Asks for a player name in a text dialog, runs the supplied find delegate through
 * ServiceCalls.RunAsync, and shows the names found as a pick list. An empty result shows a message
 * naming the search text. A tapped player with IsBookable is passed to the picked delegate; any
 * other player gets their BookingUnavailabilityReason shown under their name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SolsaVia.Core.Entities;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;

namespace SolsaVia.MyGolf.Mobile.UI.Bookings
{
    /// <summary>
    /// Adds a player to an empty place of a booking: asks for a name, lists the players the
    /// service finds, and hands on the one picked if the service says they may be booked.
    /// </summary>
    internal static class PlayerSearchDialog
    {
        /// <summary>
        /// One tag shared by the input dialog and by both message dialogs this class opens.
        /// </summary>
        private const string DialogTag = "solsavia.playerSearchDialog";

        public static void Show(BaseFragment fragment, Func<string, Task<IList<Player>>> find, Func<Player, Task> picked)
        {
            new InputTextAlertDialogFragment(fragment.GetString(Resource.String.booking_add_player), fragment.GetString(Resource.String.booking_player_name_hint))
                .SetPositiveButton(fragment.GetString(Android.Resource.String.Ok))
                .SetPositiveButtonClickedHandler(async args =>
                {
                    IList<Player> players = null;
                    // RunAsync returns true only when find completed, so players is set past this
                    // point. The IsAdded check keeps the steps below from using the
                    // FragmentManager and Context of a fragment that was detached while the search
                    // ran.
                    if (!await ServiceCalls.RunAsync(fragment.View, fragment.SecurityManager, async () => players = await find(args.Remarks)) || !fragment.IsAdded)
                        return;

                    if (players.Count == 0)
                    {
                        AlertDialogFragment.Create(fragment.GetString(Resource.String.booking_no_players_found, args.Remarks)).SetPositiveButton(Android.Resource.String.Ok).Show(fragment.FragmentManager, DialogTag);
                        return;
                    }

                    new AlertDialog.Builder(fragment.Context)
                        .SetTitle(Resource.String.booking_add_player)
                        .SetItems(players.Select(p => p.Name).ToArray(), async (sender, e) =>
                        {
                            // e.Which is the tapped row, and the rows were built from players in
                            // order, so it indexes players directly.
                            var player = players[e.Which];
                            if (player.IsBookable)
                                await picked(player);
                            else
                                AlertDialogFragment.Create(player.BookingUnavailabilityReason).SetTitle(player.Name).SetPositiveButton(Android.Resource.String.Ok).Show(fragment.FragmentManager, DialogTag);
                        })
                        .Show();
                })
                .Show(fragment.FragmentManager, DialogTag);
        }
    }
}
