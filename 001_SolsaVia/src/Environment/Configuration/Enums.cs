namespace SolsaVia.Environment.Configuration
{
    /// <summary>
    /// The union an app is built for. The manifest names it, so member names must stay as they
    /// are.
    /// </summary>
    public enum Country
    {
        Wales,
        England,
        Ireland,
        Scotland,
        NewZealand,
        Norway
    }

    /// <summary>
    /// The environment of the union's services, also named in the manifest.
    /// </summary>
    public enum Location
    {
        Production,
        Stage,
        Development
    }

    /// <summary>
    /// The web pages a profile can link to.
    /// </summary>
    public enum UrlName
    {
        AboutUs,
        ForgotPassword,
        MyStats,
        PrivacyPolicy,
        PublicSiteUrl,
        SignUpCasualGolferLink,
        SignUpFlexiLink,
        SignUpLink,
        CISClubs,
        FeedbackForm,
        MembersClubs,
        HelpPlayerStatistics
    }
}
