/*
 * Five answers numbered 1 to 5, from VerySad to VeryHappy; no member has 0, so
 * default(SurveyAnswer) matches none.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;

namespace SolsaVia.MyGolf.Mobile.UI.Survey
{
    public enum SurveyAnswer
    {
        VerySad = 1,
        Sad = 2,
        Neutral = 3,
        Happy = 4,
        VeryHappy = 5
    }

}
