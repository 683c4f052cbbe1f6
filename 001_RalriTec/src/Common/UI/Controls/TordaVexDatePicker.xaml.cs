/*
 * Derives from Border to offer a date selection whose Date binds two-way by default, alongside
 * minimum and maximum bounds that use the default one-way mode.
 */
namespace RalriTec.Common.UI.Controls;

public partial class TordaVexDatePicker : Border
{
	/// <summary>
	/// Two-way mode sends a date chosen in the control back to the bound source without the binding
	/// having to ask for it.
	/// </summary>
	public static readonly BindableProperty DateProperty = BindableProperty.Create(nameof(Date), typeof(DateTime), typeof(TordaVexDatePicker), default(DateTime), BindingMode.TwoWay);
	public static readonly BindableProperty MinimumDateProperty = BindableProperty.Create(nameof(MinimumDate), typeof(DateTime), typeof(TordaVexDatePicker), new DateTime(1900, 1, 1));
   	public static readonly BindableProperty MaximumDateProperty = BindableProperty.Create(nameof(MaximumDate), typeof(DateTime), typeof(TordaVexDatePicker), new DateTime(2100, 12, 31));

	public TordaVexDatePicker()
	{
        InitializeComponent();
	}

    public DateTime Date
    {
        get => (DateTime)GetValue(DateProperty);
        set => SetValue(DateProperty, value);
    }

	public DateTime MaximumDate
	{
        get => (DateTime)GetValue(MaximumDateProperty);
		set => SetValue(MaximumDateProperty, value);
	}

	public DateTime MinimumDate
	{
        get => (DateTime)GetValue(MinimumDateProperty);
        set => SetValue(MinimumDateProperty, value);
	}
}
