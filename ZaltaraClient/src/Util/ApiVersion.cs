namespace Zaltara.Client.Util
{
    /// <summary>
    /// Client version; Canonical goes into the handshake and ToString adds the status.
    /// </summary>
    internal class ApiVersion
    {
        private readonly int maj;
        private readonly int min;
        private readonly int sub;
        private readonly string status;

        /// <summary>
        /// Instantiate an ApiVersion object with the given Major Minor and Subrelease version numbers.
        /// </summary>
        /// <param name="maj">Major</param>
        /// <param name="min">Minor</param>
        /// <param name="sub">Subrelease</param>
        /// <param name="status">Release Status</param>
        internal ApiVersion(int maj, int min, int sub, string status = null)
        {
            this.maj = maj;
            this.min = min;
            this.sub = sub;
            this.status = status;
        }

        /// <returns>Major</returns>
        public int Maj { get { return this.maj; } }

        /// <returns>Minor</returns>
        public int Min { get { return this.min; } }

        /// <returns>Subrelease</returns>
        public int Sub { get { return this.sub; } }

        /// <summary>
        /// x.y.z Format only
        /// </summary>
        public string Canonical { get { return $"{this.maj}.{this.min}.{this.sub}"; } }
        
        /// <summary>
        /// Status is appended with an underscore, e.g. (3, 1, 2, "beta") gives "3.1.2_beta", and
        /// without status "3.1.2".
        /// </summary>
        public override string ToString()
            => this.Canonical + (this.status != null ? "_" + this.status : "");
    }
}
