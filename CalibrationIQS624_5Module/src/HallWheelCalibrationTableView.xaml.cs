/*
 * Code-behind for the calibration table view that forwards each control to the shared
 * HallWheelCalibModel instance. CalculateTableButton_Click only refills the target table,
 * ApplyTargetsAndBaseButton_Click writes the entry at the current trim to the device, and the
 * load, save and reset buttons go through the model's XML methods. The checkbox handler shows or
 * hides the right-side controls to match MisalignedMagnetCheck.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Animation;
using CommonModule;

namespace CalibrationIQS624_5Module
{
    /// <summary>
    /// Interaction logic for HallWheelCalibrationTableView.xaml
    /// </summary>
    public partial class HallWheelCalibrationTableView : UserControl
    {
        #region Constructor and fields
        /// <summary>
        /// Each collection serves as its own lock object, matching the lock statements in
        /// HallWheelCalculations.
        /// </summary>
        public HallWheelCalibrationTableView()
        {
            InitializeComponent();
            // A calibration recalculates the targets on a pool thread (HallWheelCalculations locks them).
            BindingOperations.EnableCollectionSynchronization(HallWheelCalibModel.hallWheelCalibModel.LeftTarget, HallWheelCalibModel.hallWheelCalibModel.LeftTarget);
            BindingOperations.EnableCollectionSynchronization(HallWheelCalibModel.hallWheelCalibModel.RightTarget, HallWheelCalibModel.hallWheelCalibModel.RightTarget);
        }
        #endregion
        #region Button Methods
        private void CalculateTableButton_Click(object sender, RoutedEventArgs e)
        {
            // Same flag order as the model, so the largest set flag wins; with none set BaseCounts
            // stays 0 and HallWheelCalculations divides by zero.
            int BaseCounts = 0;
            if (HallWheelCalibModel.hallWheelCalibModel.BaseCounts_75) BaseCounts = 75;
            if (HallWheelCalibModel.hallWheelCalibModel.BaseCounts_100) BaseCounts = 100;
            if (HallWheelCalibModel.hallWheelCalibModel.BaseCounts_150) BaseCounts = 150;
            if (HallWheelCalibModel.hallWheelCalibModel.BaseCounts_200) BaseCounts = 200;
            decimal leftCurrent, rightCurrent = 0;
            // Parses in the current culture the currents are shown in; an empty box, which "#.##"
            // gives for zero, fails too, and the right box is only checked with a misaligned
            // magnet.
            if (!Decimal.TryParse(HallWheelCalibModel.hallWheelCalibModel.LeftCurrent, out leftCurrent) ||
                (HallWheelCalibModel.hallWheelCalibModel.MisalignedMagnetCheck &&
                 !Decimal.TryParse(HallWheelCalibModel.hallWheelCalibModel.RightCurrent, out rightCurrent)))
            {
                MessageBox.Show("Enter a numeric current value.");
                return;
            }
            // Only the table is refilled; nothing reaches the device until ApplyTargetsAndBase
            // runs.
            if (HallWheelCalibModel.hallWheelCalibModel.MisalignedMagnetCheck)
                HallWheelCalibModel.hallWheelCalibModel.HallWheelCalculations(
                    leftCurrent, 
                    rightCurrent, 
                    BaseCounts, 
                    HallWheelCalibModel.hallWheelCalibModel.MaxCounts);
            else
                HallWheelCalibModel.hallWheelCalibModel.HallWheelCalculations(
                    leftCurrent,
                    leftCurrent,
                    BaseCounts,
                    HallWheelCalibModel.hallWheelCalibModel.MaxCounts);
        }

        private void ApplyTargetsAndBaseButton_Click(object sender, RoutedEventArgs e)
        {
            HallWheelCalibModel.hallWheelCalibModel.ApplyTargetsAndBase();
        }
        #endregion
        #region Checkbox Methods
        /// <summary>
        /// Acts on the model flag's current value: clear hides the right label and box and relabels
        /// the left one for a single current, set shows all three again.
        /// </summary>
        private void MisalignedMagnetCheck_Clicked(object sender, RoutedEventArgs e)
        {
            if (!HallWheelCalibModel.hallWheelCalibModel.MisalignedMagnetCheck)
            {
                CH4_5Label.Visibility = Visibility.Hidden;
                RightCurrentText.Visibility = Visibility.Hidden;
                CH2_3Label.Text = "Current:";
            }
            else
            {
                CH4_5Label.Visibility = Visibility.Visible;
                CH2_3Label.Visibility = Visibility.Visible;
                RightCurrentText.Visibility = Visibility.Visible;
                CH2_3Label.Text = "CH2/3:";
            }
        }
        #endregion
        #region Load Calibration Methods
        private void LoadCalibrationButton_Click(object sender, RoutedEventArgs e)
        {
            HallWheelCalibModel.hallWheelCalibModel.LoadCalibrationData();
        }
        private void SaveCalibrationButton_Click(object sender, RoutedEventArgs e)
        {
            HallWheelCalibModel.hallWheelCalibModel.SaveCalibrationData();
        }

        private void ResetCalibrationButton_Click(object sender, RoutedEventArgs e)
        {
            HallWheelCalibModel.hallWheelCalibModel.ResetDefaultCalib();
        }
        #endregion
    }
}
