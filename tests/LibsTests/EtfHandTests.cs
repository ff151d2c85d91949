using ETFHandProj1;
using ETFHandStandIn;
using Xunit;

public class EtfHandTests
{
    [Fact]
    public void EventsReachTheHost()
    {
        var control = new ETFHandControl();
        IETFHandEvents_Event events = control.Events();
        int clicks = 0;
        IETFHandEvents_OnClickEventHandler onClick = () => clicks++;
        events.OnClick += onClick;
        events.OnKeyPress += (ref short key) => key = (short)'B';
        control.Click();
        Assert.Equal(1, clicks);
        Assert.Equal((short)'B', control.KeyPress((short)'a'));

        events.OnClick -= onClick;
        control.Click();
        Assert.Equal(1, clicks);
        Assert.Equal(1, control.SinkCount);
    }
}
