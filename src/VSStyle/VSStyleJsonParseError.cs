/*
 * JSON parse errors numbered from None 0 to UnspecificSyntaxError 17, covering string, number,
 * object and array failures as well as document-level ones.
 */
namespace Ralleria.VOCALOID.VSStyle
{
    public enum VSStyleJsonParseError
    {
        None = 0,
        DocumentEmpty,
        DocumentRootNotSingular,
        ValueInvalid,
        ObjectMissName,
        ObjectMissColon,
        ObjectMissCommaOrCurlyBracket,
        ArrayMissCommaOrSquareBracket,
        StringUnicodeEscapeInvalidHex,
        StringUnicodeSurrogateInvalid,
        StringEscapeInvalid,
        StringMissQuotationMark,
        StringInvalidEncoding,
        NumberTooBig,
        NumberMissFraction,
        NumberMissExponent,
        Termination,
        UnspecificSyntaxError,
    }
}
