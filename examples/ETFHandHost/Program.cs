// Plays the host form of the ETFHand control: hands it a font through the wrapper's IETFHand,
// subscribes to its events through IETFHandEvents_Event and prints what arrives.
// Usage: ETFHandHost.exe [fontName] [key]
using System;
using ETFHandProj1;
using ETFHandStandIn;

class Program
{
    static void Main(string[] args)
    {
        var control = new ETFHandControl();
        IETFHand hand = control;
        hand.let_Font(new FontDisp { Name = args.Length > 0 ? args[0] : "SimSun", Size = 12 });
        Console.WriteLine("Font: " + hand.get_Font().Name);

        IETFHandEvents_Event events = control.Events();
        events.OnClick += () => Console.WriteLine("OnClick");
        events.OnOutText += () => Console.WriteLine("OnOutText");
        events.OnKeyPress += (ref short key) => { Console.WriteLine("OnKeyPress " + (char)key); key = (short)char.ToUpper((char)key); };

        control.Click();
        control.OutText();
        short back = control.KeyPress((short)(args.Length > 1 ? args[1][0] : 'a'));
        Console.WriteLine("Key back: " + (char)back);
        Console.WriteLine("Calls: " + string.Join(",", control.Calls));
    }
}
