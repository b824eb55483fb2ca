/*
 * Declares MsgBox's Window base, its combinable style flags and its result codes.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace Flux
{
public partial class MsgBox
	:
	Window
{
/// <summary>
/// SaveDiscardCancel includes Exclaim, so it shows the "!" icon.
/// </summary>
[Flags]
public enum			EStyle						:int		{YesNo=0x04, Cancel=0x10, YesNoCancel=YesNo|Cancel, DefaultYes=0x01, DefaultNo=0x02, DefaultCancel=0x40, OK=0x08, SaveDiscard=0x20, SaveDiscardCancel=SaveDiscard|Cancel|Exclaim, Exclaim=0x80}
public enum			EResult						:int		{Yes=1, No, OK, Cancel, Save, Discard}

					}//MsgBox: class.
}//Flux: namespace.
