// A stand-in for Syncfusion's EditControl written for this project (not the vendor's code).
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.syncfusion.com/wpf", "Syncfusion.Windows.Edit")]
