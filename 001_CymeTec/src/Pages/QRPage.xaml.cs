/*
 * Builds the page and binds it to a new QRViewModel, which the page also keeps.
 */
using CymeTec.ViewModels;

namespace CymeTec.Pages;

public partial class QRPage : ContentPage
{
    QRViewModel vm;
	public QRPage()
	{
		InitializeComponent();

		BindingContext = vm = new QRViewModel();
	}
}
