/*
 * Binding model that exposes a NestJob's settings to the job bar's data bindings. Lengths are
 * converted to display units, and every write goes straight to the job or its config. Only a Name
 * change raises PropertyChanged, and it raises it for TJobNo, which is derived from the name.
 */
using System.Windows;
using System.Windows.Controls;
using Flux.Controls;
using System.ComponentModel;

namespace Flux
{
   public partial class JobBar: Window
   {
      public class NestJobModel: INotifyPropertyChanged
      {
         private NestJob mJob;
         public NestJobModel(NestJob job)
         {
            mJob= job;
         }
         /// <summary>
         /// Stored as a float in job units. The displayed value is the stored value times
         /// UnitScale, and writes divide by it again.
         /// </summary>
         public double Bridge 
         { 
            get { return mJob.Bridge * UI.UnitScale; }
            set { mJob.Bridge = (float)(value / UI.UnitScale); }
         }
         public string MachineName
         {
            get { return mJob.Config.Machine.Name; }
         }
         public string MatrlName
         {
            get { return mJob.Config.FullMatrlDescription + ", " + UI.WithUnit(mJob.Config.Thickness); }
         }
         public string Name
         {
            get { return mJob.Name; }
            // Renaming also updates the document tab and notifies TJobNo.
            set 
            { 
               mJob.Name = value; 
               DocumentTab.It.UpdateTab();
               RaisePropChanged("TJobNo");
            }
         }
         public string TJobNo
         {
            // Program number computed from the current job name on every read.
            get { return TrumpfLaserCodeGenerator.ToProgramNo(mJob.Name); }
         }
         /// <summary>
         /// Exposed as an int through a byte cast of ECorner, which suits the corner combo.
         /// </summary>
         public int StartCorner
         {
            get { return (byte)mJob.StartCorner;}
            set { mJob.StartCorner = (ECorner)(byte)value; }
         }
         public bool NestInHoles
         {
            get { return mJob.NestInHoles; }
            set { mJob.NestInHoles = value; }
         }
         public bool SpreadOutParts
         {
            get { return mJob.Config.SettingsNest.SpreadOutLastLayout; }
            set { mJob.Config.SettingsNest.SpreadOutLastLayout = value; }
         }
         public bool LongPartsAcrossSlats
         {
            get { return mJob.Config.SettingsNest.LongPartsAcrossSlats; }
            set { mJob.Config.SettingsNest.LongPartsAcrossSlats= value;}
         }
         public bool LessNestPatterns
         {
            get { return mJob.LessNestPatterns; }
            set { mJob.LessNestPatterns = value; }
         }

         public string UnitLegend 
         {
            get { return UI.UnitName; }
         }

         public event PropertyChangedEventHandler PropertyChanged;
         private void RaisePropChanged(string propName)
         {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
         }
      }
   }
}
