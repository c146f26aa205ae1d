namespace SeltaVo.Validation
{
    /// <summary>
    /// Boolean/Calculation operators
    /// </summary>
    public enum Operators
    {
        #region Arithmetical

        /// <summary>
        /// Arithmetical Negation "-"
        /// </summary>
        Negation,
        /// <summary>
        /// Arithmetical Exponentiation "^"
        /// </summary>
        Exponentiation,
        /// <summary>
        /// Arithmetical Division "/"
        /// </summary>
        Division,
        /// <summary>
        /// Arithmetical Remainder "%"
        /// </summary>
        Remainder,
        /// <summary>
        /// Arithmetical Multiplication "*"
        /// </summary>
        Multiplication,
        /// <summary>
        /// Arithmetical Addition "+"
        /// </summary>
        Addition,
        /// <summary>
        /// Arithmetical Subtraction "-"
        /// </summary>
        Subtraction,
        /// <summary>
        /// String Concatination "&"
        /// </summary>
        Concatination,

        #endregion

        #region Relational

        /// <summary>
        /// Relational Equals "=="
        /// </summary>
        Equals,
        /// <summary>
        /// Relational Greater Than ">"
        /// </summary>
        GreaterThan,
        /// <summary>
        /// Relational Less Than "&lt;"
        /// </summary>
        LessThan,
        /// <summary>
        /// Relational Less Than Or Equal "&lt;="
        /// </summary>
        LessThanOrEqual,
        /// <summary>
        /// Relational Greater Than Or Equal ">="
        /// </summary>
        GreaterThanOrEqual,
        /// <summary>
        /// Relational Not Equal "&lt;>"
        /// </summary>
        NotEqual,

        #endregion

        #region Boolean

        /// <summary>
        /// Boolean Not "!"
        /// </summary>
        Not,
        /// <summary>
        /// Boolean Or "|"
        /// </summary>
        Or,
        /// <summary>
        /// Boolean And "&"
        /// </summary>
        And

        #endregion
    }
}
