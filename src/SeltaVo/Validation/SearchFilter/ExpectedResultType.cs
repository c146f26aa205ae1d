namespace SeltaVo.Validation.SearchFilter
{
    /// <summary>
    /// The Expected Result Type associated with a given SearchFieldExpression
    /// </summary>
    public enum ExpectedResultType
    {
        /// <summary>
        /// Expect a Numerical Answer
        /// </summary>
        Numerical,
        /// <summary>
        /// Expect a Boolean Answer
        /// </summary>
        Boolean,
        /// <summary>
        /// Expect a Date Answer
        /// </summary>
        Date,
        /// <summary>
        /// Expect a String Answer
        /// </summary>
        String,
        /// <summary>
        /// Expect a Pick List Answer
        /// </summary>
        PickList,
        /// <summary>
        /// Expect a Invalid Answer
        /// </summary>
        Invalid
    }
}
