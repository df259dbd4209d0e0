namespace FacturaElectronicaCR_CS
{
    /// <summary>
    /// The token server's JSON answer, as TokenHacienda reads it.
    /// </summary>
    class Token
    {
        public string access_token { get; set; }
        public string refresh_token { get; set; }
    }
}
