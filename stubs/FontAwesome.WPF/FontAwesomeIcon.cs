// Stand-in for FontAwesome.WPF (FontAwesomeIcon): the icon names the program uses. None means no icon;
// the others are the names the masterable popup gives its items (013 MasterablePopup).
namespace FontAwesome.WPF
{
    public enum FontAwesomeIcon
    {
        None = 0,
        Briefcase,
        Copy,
        Cube,
        Diamond,
        Download,
        File
    }
}
