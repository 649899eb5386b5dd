/*
 * Lists the loaded plug-in components by menu kind, leaving out items whose Display is false
 * unless hidden ones are asked for. It also finds a single component by name or by page, giving
 * null when none matches.
 */
using TELTATRO.Common.Navigation;

namespace TELTATRO.Common.DynamicComponent;

public interface IComponentLoader
{
    void LoadComponents();

    IEnumerable<TopMenuItem> GetTopMenuItems(bool getHiddenItems = false);

    IEnumerable<SecondaryMenuItem> GetSecondaryMenuItems(bool getHiddenItems = false);

    IEnumerable<IDynamicComponent> GetFunctionalMenuItemComponents(bool getHiddenItems = false);

    IDynamicComponent? GetComponentByName(string name);

    IDynamicComponent? GetComponentByPage(string page);
}
