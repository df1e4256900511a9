namespace VirtualStudio3.Base3 {
    public static class Api3 {
        /// <summary>
        /// Set when a clip's file is missing and its placeholder is shown instead.
        /// </summary>
        public static bool hasMediaLoadErrors;
    }
}
