/*
 * Fixed English texts for a COVID-19 check-in prompt. The primary text uses "\n\n" to place a
 * blank line between its two paragraphs, and the secondary text offers the opt-out option.
 */
namespace SolsaVia.MyGolf.Mobile.Utils
{
    static class StringConstants
    {
        //Messages
        public const string Covid19PrimaryText = "To operate safely within public health guidelines, we require you to check-in and register your details upon arrival on-site at a golf club.\n\nThis conforms with the guidelines set by government in response to COVID-19. Keep safe, stay healthy.";
        public const string Covid19SecondaryText = "I am not visiting a golf club, I am just using the app.";
    }
}
