/*
 * Shows a number in a Text component in short form, with a K, M or B suffix. The value comes from
 * SetValue, which stores an int or a float and records which type it got. If SetValue has not run
 * yet, Start parses the text already in the field instead. DisplayParsedValue then reads the
 * stored value of the recorded type and formats it through the static ConvertFloatToHumanText,
 * which callers can also use on its own.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class HumanReadableNumbers : MonoBehaviour
{
	private const string BillionsUnit = "B";
	private const string MillionsUnit = "M";
	private const string ThousandsUnit = "K";
	
	private const float OneBillion = 1e9f;
	private const float OneMillion = 1e6f;
	private const float OneThousand = 1e3f;

	private Text TextField;

	[SerializeField]
	private int NumberOfDecimalPlaces;
	
	/// <summary>
	/// Only one of the two backend fields is current at a time, and BackendType says which. Null
	/// means nothing has been set or parsed yet, and DisplayParsedValue then writes "0".
	/// </summary>
	private int BackendInt;
	private float BackendFloat;
	private Type BackendType;

	public void SetValue(float value)
	{
		BackendFloat = value;
		BackendType = typeof(float);
		DisplayParsedValue();
	}

	public void SetValue(int value)
	{
		BackendInt = value;
		BackendType = typeof(int);
		DisplayParsedValue();
	}
	
	void Awake()
	{
		TextField = GetComponent<Text>();

		new Assert(TextField).IsNotNull();
	}
	
	void Start()
	{
		ParseTextValue();
		DisplayParsedValue();
	}
	
	void ParseTextValue()
	{
		// A value already given through SetValue before Start takes precedence over the text the
		// field was authored with.
		if (BackendType == null)
		{
			// Integers are tried first, so "42" is kept as an int and only text like "4.2" falls
			// through to the float parse.
			if (int.TryParse(TextField.text, out BackendInt)) { BackendType = typeof(int); }
			else if (float.TryParse(TextField.text, out BackendFloat)) { BackendType = typeof(float); }
			else
			{
				Debug.LogWarning("Unable to parse text field number: " + TextField.text);
				BackendType = null;
			}
		}
	}
	
	void DisplayParsedValue()
	{
		string output;
		
		// The int is widened to float here, so both types share one formatter.
		if (BackendType == typeof(int)) output = ConvertFloatToHumanText(BackendInt);
		else if (BackendType == typeof(float)) output = ConvertFloatToHumanText(BackendFloat);
		else output = "0";
	
		TextField.text = output;
	}
	
	string ConvertFloatToHumanText(float numericValue)
	{
		return ConvertFloatToHumanText(numericValue, NumberOfDecimalPlaces);
	}
	
	/// <summary>
	/// Thresholds are checked from largest down, and the value is divided by the unit it passed.
	/// With 2 decimal places, 1,500,000 passes the million check, becomes 1.5 and is shown as
	/// "1.50M". 999,999 stays under a million and becomes "1000.00K".
	/// </summary>
	public static string ConvertFloatToHumanText(float numericValue, int numberOfDecimalPlaces) 
	{
		string outputText;
		// Shorthand for auto-denomination format string - where {0} is numericValue, and {1} is denomination
		var autoDenominationFormatString = string.Format("{{0:F{0}}}{{1}}", numberOfDecimalPlaces);
		
		if (numericValue >= OneBillion) 
		{
			numericValue /= OneBillion;
			outputText = string.Format(autoDenominationFormatString, numericValue, BillionsUnit);
		}
		else if (numericValue >= OneMillion) 
		{
			numericValue /= OneMillion;
			outputText = string.Format(autoDenominationFormatString, numericValue, MillionsUnit);
		}
		else if (numericValue >= OneThousand) {
			numericValue /= OneThousand;
			outputText = string.Format(autoDenominationFormatString, numericValue, ThousandsUnit);
		}
		else
		{
			// Values under one thousand get no suffix but keep the decimal places, so 999 with one
			// place shows "999.0". Negative values always land here unscaled.
			outputText = string.Format(autoDenominationFormatString, numericValue, string.Empty);
		}

		return outputText;
	}
}
