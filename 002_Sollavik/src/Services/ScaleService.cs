using System;
using System.Globalization;
using System.IO.Ports;
using System.Text;

namespace Sollavik.Services;

/// <summary>Едно замерване на тежест — винаги в грамове; Raw е каквото везната е изпратила.</summary>
public sealed class ScaleReading
{
    /// <summary>Тежестта в грамове.</summary>
    public double Grams { get; set; }
    /// <summary>Везната я е отчела като устойчива.</summary>
    public bool Stable { get; set; } = true;
    /// <summary>Суровият отговор — за диагностика на кабела и скоростта.</summary>
    public string Raw { get; set; } = "";
    /// <summary>Кога е замерена — да се види дали не е старо.</summary>
    public DateTime Taken { get; set; } = DateTime.Now;
    /// <summary>Текстът — грамове, които не са цели, се показват с един знак след десетичната.</summary>
    public string Text => Grams % 1 == 0
        ? ((long)Grams).ToString(CultureInfo.InvariantCulture) + "g"
        : Grams.ToString("0.#", CultureInfo.InvariantCulture) + "g";
}

/// <summary>
/// Профил за везна по серийния порт — параметрите на обмена: скорост, четност,
/// битове, заявка и терминатор.
/// </summary>
public sealed class ScaleProfile
{
    public string Name { get; set; } = "";
    public int BaudRate { get; set; } = 4800;
    public Parity Parity { get; set; } = Parity.Odd;
    public int DataBits { get; set; } = 8;
    public StopBits StopBits { get; set; } = StopBits.One;
    /// <summary>Байтовете, които се изпращат като заявка.</summary>
    public byte[] Request { get; set; } = { 0x05 };
    /// <summary>Байтът, който маркира края на отговора.</summary>
    public byte Terminator { get; set; } = 0x1E;
    /// <summary>Колко грама е една единица от отговора на везната.</summary>
    public double UnitGrams { get; set; } = 1;
    /// <summary>Време за чакане на отговора след заявката.</summary>
    public int ReadTimeoutMs { get; set; } = 1500;

    public static ScaleProfile EnqRs4800 => new()
    {
        Name = "EnqRs4800",
        BaudRate = 4800,
        Parity = Parity.Odd,
        DataBits = 8,
        StopBits = StopBits.One,
        Request = new byte[] { 0x05 },
        Terminator = 0x1E,
        UnitGrams = 1,
    };
}

/// <summary>
/// Връзка с везната — отваря порта, изпраща заявката и връща грамовете.
/// </summary>
public sealed class ScaleService
{
    public ScaleProfile Profile { get; set; } = ScaleProfile.EnqRs4800;
    /// <summary>Портът е свойство, не част от профила — всяка машина си го избира.</summary>
    public string PortName { get; set; } = "COM1";

    /// <summary>Портовете в машината.</summary>
    public static string[] AvailablePorts() => SerialPort.GetPortNames();

    /// <summary>
    /// Една проба — отваря порта, изпраща заявката, чете до терминатора, извлича
    /// грамовете, затваря. Без отговор или с неразчетим отговор хвърля изключение,
    /// никога не връща нула.
    /// </summary>
    public ScaleReading Read()
    {
        ScaleProfile p = Profile;
        using var port = new SerialPort(PortName, p.BaudRate, p.Parity, p.DataBits, p.StopBits);
        port.ReadTimeout = p.ReadTimeoutMs;
        port.WriteTimeout = p.ReadTimeoutMs;
        port.Open();
        // Bytes left from an earlier exchange are dropped before the request, so they are not read
        // as this answer.
        port.DiscardInBuffer();
        port.DiscardOutBuffer();
        port.Write(p.Request, 0, p.Request.Length);

        string raw = ReadUntil(port, p.Terminator, p.ReadTimeoutMs);
        // Whatever arrives after the terminator is discarded so the next Read starts clean.
        port.DiscardInBuffer();
        return Parse(raw, p);
    }

    private static string ReadUntil(SerialPort port, byte terminator, int timeoutMs)
    {
        var sb = new StringBuilder();
        var deadline = DateTime.UtcNow.AddMilliseconds(timeoutMs);
        // The deadline bounds the whole read; ReadTimeout bounds only each single byte.
        while (DateTime.UtcNow < deadline)
        {
            int b;
            try { b = port.ReadByte(); }
            catch (TimeoutException) { break; }
            if (b < 0 || b == terminator) break;
            sb.Append((char)b);
            // The loop stops at 65 characters, so an endless stream without terminator still
            // returns.
            if (sb.Length > 64) break;   // никаква проба не ѝ трябват 64 байта — боклукът не пълни паметта
        }
        // No bytes at all throws instead of parsing an empty string.
        if (sb.Length == 0)
            throw new TimeoutException("Везната не отговори — нито един байт.");
        return sb.ToString();
    }

    /// <summary>
    /// Взима само цифрите, знака минус и десетичния разделител ('.' или ',').
    /// Няма цифра — няма отчит (изключение), не нула — иначе неразчетим отговор
    /// би записал празна тежест като истина.
    /// </summary>
    internal static ScaleReading Parse(string raw, ScaleProfile p)
    {
        var digits = new StringBuilder();
        bool neg = false;
        foreach (char c in raw)
        {
            // Digits are joined across gaps, so "1 234" becomes 1234, and a minus anywhere makes
            // the value negative.
            if (char.IsDigit(c)) digits.Append(c);
            else if (c == '-') neg = true;
            else if (c is '.' or ',') digits.Append('.');
        }
        if (digits.Length == 0)
            throw new FormatException("Липсва отчит в отговора на везната: \"" + raw + "\"");
        // Several separators, as in "1.2.3", produce a string double.Parse rejects, so it throws
        // FormatException.
        double v = double.Parse(digits.ToString(), CultureInfo.InvariantCulture);
        if (neg) v = -v;
        // With UnitGrams 0.1, a reply of 1234 gives 123.4 g.
        return new ScaleReading { Grams = v * p.UnitGrams, Stable = true, Raw = raw };
    }
}
