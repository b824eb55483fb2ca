/*
 * Builds the panel for a field item: its expression path, QR code and barcode switches and, for
 * plain values only, decimal places and a forced unit. Toggling either code switch calls Refresh,
 * so the panel is rebuilt and the number options appear or disappear.
 */
using System.Collections.Generic;

namespace Flux;

public class RIFieldGlob: Glob
{
	public RIFieldGlob(RIField field): base(field)
			=> mField = field;

	public override void GetUI(List<GElement> set)
	{
		set.Add(new GTextBox(EGTag.RIExpr, mField, nameof(mField.Path)){NoGang = true});
		set.Add(new GCheckBox(EGTag.QRCode, this, nameof(IsQRCode)){NoGang = true});
		set.Add(new GCheckBox(EGTag.Barcode, this, nameof(IsBarcode)){NoGang = true});
		if (!IsQRCode && !IsBarcode)
		{
			set.Add(new GTextBox(EGTag.RIDecimals, this, nameof(Decimals), 0,6, 1) {NanOK = true});
			set.Add(new GChoices(EGTag.ForceUnit, this, nameof(Unit), nameof(Units)));
		}
	}

	private int Unit { get=>mField.Unit;  set {mField.Unit = value; Hub.Modified(mField);} }
	private string[] Units { get=>7517.XLSplit(); }

	/// <summary>
	/// NaN means no fixed decimals and is stored as -1. Input outside 0..9 is also stored as -1,
	/// and other values round half up, so 2.5 stores 3 and 2.4 stores 2.
	/// </summary>
	private double Decimals 
	{ 
		get => mField.Decimals<0? double.NaN : mField.Decimals; 
		set 
		{ 
			if (double.IsNaN(value) || value<0 || value>9) 
				mField.Decimals = -1; 
			else 
				mField.Decimals=(int)(value+0.5); 
	
			Hub.Modified(mField); 
		} 
	}
	private bool IsBarcode { get=>mField.IsBarcode; set {mField.IsBarcode=value; Hub.Modified(mField); Refresh();}}
	private bool IsQRCode { get=>mField.IsQRCode; set {mField.IsQRCode=value; Hub.Modified(mField); Refresh();}}

	RIField mField;
}
