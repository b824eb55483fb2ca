using System.Globalization;

namespace Flux;

/// <summary>Evaluates a typed value: a number or an arithmetic expression ("12.5+3*2", "(10-4)/3", "2^3", "sqrt(2)*10",
/// "sin(30)"), with unit suffixes on numbers or brackets: lengths mm, cm, m, in or ", ft or ' (converted to Unit),
/// angles deg or ° and rad (converted to degrees when Degrees is set, else to radians). Constant pi.</summary>
public class DEval
{
    public enum EStatus { OK, Empty, SyntaxError, UnknownName, MathError }

    /// <summary>Angles are in degrees: trig functions take and give degrees, and "rad" converts to degrees</summary>
    public bool Degrees;

    /// <summary>The unit typed lengths are converted to (the unit the box shows: UI.Unit)</summary>
    public EUnit Unit = Hub.GetUIUnit();

    /// <summary>Evaluates the text; value is NaN unless the status is OK</summary>
    public EStatus Evaluate(string text, out double value)
    {
        // All parse state is reset for each call. Null or whitespace-only text gives Empty.
        value = double.NaN;
        mText = text ?? "";
        mPos = 0;
        mStatus = EStatus.OK;
        if (string.IsNullOrWhiteSpace(mText)) return EStatus.Empty;
        var v = Sum();
        SkipBlanks();
        // Text left over after a full expression is a SyntaxError: "3 4".
        if (mStatus == EStatus.OK && mPos < mText.Length) mStatus = EStatus.SyntaxError;
        if (mStatus == EStatus.OK && (double.IsNaN(v) || double.IsInfinity(v))) mStatus = EStatus.MathError;
        if (mStatus == EStatus.OK) value = v;
        return mStatus;
    }

    double Sum()
    {
        var v = Product();
        while (mStatus == EStatus.OK)
        {
            // Precedence runs from loosest to tightest: Sum, Product, Unary, WithUnit, Primary.
            if (Take('+')) v += Product();
            else if (Take('-')) v -= Product();
            else break;
        }
        return v;
    }

    double Product()
    {
        var v = Unary();
        while (mStatus == EStatus.OK)
        {
            if (Take('*')) v *= Unary();
            else if (Take('/'))
            {
                var d = Unary();
                // Division by zero reports MathError instead of producing infinity.
                if (d == 0) return Fail(EStatus.MathError);
                v /= d;
            }
            else break;
        }
        return v;
    }

    double Unary()
    {
        if (Take('-')) return -Unary();
        if (Take('+')) return Unary();
        var v = WithUnit();
        // '^' binds tighter than the sign and groups from the right: "-2^2" gives -4, and "2^3^2"
        // gives 2^9 = 512.
        return Take('^') ? Math.Pow(v, Unary()) : v;
    }

    double WithUnit()
    {
        var v = Primary();
        if (mStatus != EStatus.OK) return v;
        SkipBlanks();
        // Lengths go to millimetres first, then to Unit: 2" is 50.8 mm, or 2 when Unit is inch.
        if (Take('"')) return Length(v * 25.4);
        if (Take('\'')) return Length(v * 304.8);
        if (Take('°')) return Degrees ? v : v * Math.PI / 180;
        var start = mPos;
        // Name reads every letter in a row, so "mm" is never read as "m" twice.
        var name = Name();
        switch (name)
        {
            case "": return v;
            case "mm": return Length(v);
            case "cm": return Length(v * 10);
            case "m": return Length(v * 1000);
            case "in": return Length(v * 25.4);
            case "ft": return Length(v * 304.8);
            case "deg": return Degrees ? v : v * Math.PI / 180;
            case "rad": return Degrees ? v * 180 / Math.PI : v;
        }
        // An unknown suffix such as "5 kg" gives UnknownName.
        mPos = start;
        return Fail(EStatus.UnknownName);
    }

    double Length(double mm) => Unit == EUnit.Inch ? mm / 25.4 : mm;

    double Primary()
    {
        SkipBlanks();
        if (Take('('))
        {
            var v = Sum();
            return Take(')') ? v : Fail(EStatus.SyntaxError);
        }
        if (mPos < mText.Length && (char.IsDigit(mText[mPos]) || mText[mPos] == '.')) return Number();
        var name = Name();
        if (name == "") return Fail(EStatus.SyntaxError);
        if (name == "pi") return Math.PI;
        // Any name other than pi must be a function call with brackets.
        if (!Take('(')) return Fail(EStatus.UnknownName);
        var a = Sum();
        if (!Take(')')) return Fail(EStatus.SyntaxError);
        // In degree mode, trig arguments and inverse results are in degrees: asin(0.5) gives 30.
        var k = Degrees ? Math.PI / 180 : 1;
        return name switch
        {
            "sin" => Math.Sin(a * k),
            "cos" => Math.Cos(a * k),
            "tan" => Math.Tan(a * k),
            "asin" => Math.Asin(a) / k,
            "acos" => Math.Acos(a) / k,
            "atan" => Math.Atan(a) / k,
            "sqrt" => a < 0 ? Fail(EStatus.MathError) : Math.Sqrt(a),
            "abs" => Math.Abs(a),
            _ => Fail(EStatus.UnknownName),
        };
    }

    double Number()
    {
        var start = mPos;
        while (mPos < mText.Length && (char.IsDigit(mText[mPos]) || mText[mPos] == '.')) mPos++;
        // The exponent is taken only if a digit follows. "2e" leaves "e" as an unknown unit name.
        if (mPos < mText.Length && mText[mPos] is 'e' or 'E' && mPos + 1 < mText.Length
            && (char.IsDigit(mText[mPos + 1]) || (mText[mPos + 1] is '-' or '+' && mPos + 2 < mText.Length && char.IsDigit(mText[mPos + 2]))))
        {
            mPos += 2;
            while (mPos < mText.Length && char.IsDigit(mText[mPos])) mPos++;
        }
        return double.TryParse(mText.AsSpan(start, mPos - start), NumberStyles.Float, CultureInfo.InvariantCulture, out var v)
            ? v : Fail(EStatus.SyntaxError);
    }

    string Name()
    {
        SkipBlanks();
        var start = mPos;
        while (mPos < mText.Length && char.IsLetter(mText[mPos])) mPos++;
        // Names are lowercased, so "SIN" and "MM" are accepted.
        return mText[start..mPos].ToLowerInvariant();
    }

    bool Take(char c)
    {
        SkipBlanks();
        // After the first failure Take always returns false, so the parse unwinds without
        // consuming more text.
        if (mStatus != EStatus.OK || mPos >= mText.Length || mText[mPos] != c) return false;
        mPos++;
        return true;
    }

    void SkipBlanks()
    {
        while (mPos < mText.Length && char.IsWhiteSpace(mText[mPos])) mPos++;
    }

    double Fail(EStatus status)
    {
        // The first error is kept and later ones are ignored.
        if (mStatus == EStatus.OK) mStatus = status;
        return double.NaN;
    }

    string mText;
    int mPos;
    EStatus mStatus;
}
