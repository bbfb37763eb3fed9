namespace landalor
{
    /// <summary>
    /// The status service's JSON answer.
    /// </summary>
    class StatusRequest
    {
        public int Code { get; set; }
        public string Description { get; set; }
        public string Upo { get; set; }
    }
}
