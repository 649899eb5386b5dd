namespace TELTATRO.Common.Navigation;

public abstract class MenuItem
{
    /// <summary>
    /// False hides the item from the menus unless hidden items are asked for.
    /// </summary>
    public bool Display { get; set; }
}

public class TopMenuItem : MenuItem;

public class SecondaryMenuItem : MenuItem;

public class FunctionalMenuItem : MenuItem;
