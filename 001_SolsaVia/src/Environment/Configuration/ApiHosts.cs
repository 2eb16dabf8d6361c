namespace SolsaVia.Environment.Configuration
{
    public static class ApiHosts
    {
        /// <summary>
        /// The bare host of a union's services. Development is the service on this machine.
        /// </summary>
        public static string GetApiHost(Country country, Location location)
        {
            var union = country.ToString().ToLowerInvariant();
            switch (location)
            {
                case Location.Development:
                    return "localhost:5001";
                case Location.Stage:
                    return $"api-stage.{union}.union.example";
                default:
                    return $"api.{union}.union.example";
            }
        }
    }
}
