/*
 * Declares the enumerations shared by the report controls. Except in rmDataStatus, members take
 * values from zero in the order declared. A checkbox script reads its Checked and BorderStyle keys
 * as integers and casts them straight to these enums, so reordering the members changes how stored
 * layouts are read.
 */
namespace RalvoBex.ReportMax
{
    // The numbers are those of the layout files' keys (Type, BorderStyle, Alignment, ...).
    public enum rmReportFieldType
    {
        rmFieldText, rmFieldLabel, rmFieldImage, rmFieldChart, rmFieldLine, rmFieldShape, rmFieldTable,
        rmFieldSubReport, rmFieldList, rmFieldCheckbox, rmFieldPageBreak, rmFieldBarcode
    }

    public enum rmSectionType
    {
        rmReportHeader, rmPageHeader, rmGroupHeader, rmDetail, rmGroupFooter, rmPageFooter, rmReportFooter
    }

    public enum rmBorderStyle
    {
        /// <summary>
        /// In the checkbox's Print, only Solid, Dash and Dot get a pen, whose width is the border
        /// width scaled by nScaleY. None and Transparent draw with Pens.Transparent. As script
        /// values, 2 is Dash and 3 is Dot.
        /// </summary>
        rmBorderStyleNone, rmBorderStyleSolid, rmBorderStyleDash, rmBorderStyleDot, rmBorderStyleTransparent
    }

    // BarcodeGenerator.barAlignment is cast from this enum and keeps its order.
    public enum rmCaptionHorizontalAlignment { rmHAlignLeft, rmHAlignCenter, rmHAlignRight }

    public enum rmCaptionVerticalAlignment { rmVAlignTop, rmVAlignCenter, rmVAlignBottom }

    public enum rmVerticalCaption { }

    public enum rmFormatType { rmFormatNumber, rmFormatCurrency, rmFormatDate, rmFormatTime, rmFormatDateTime }

    public enum rmFunctionType { rmFunctionTypeNone, rmFunctionTypePageNumber, rmFunctionTypePageTotal, rmFunctionTypeNow }

    public enum rmBarcodeType
    {
        rmBarcodeTypeUPCA, rmBarcodeTypeUPCE, rmBarcodeTypeCode39, rmBarcodeTypeCode93, rmBarcodeTypeCode128,
        rmBarcodeTypeInterleaved2of5, rmBarcodeTypePDF417, rmBarcodeTypeEAN13, rmBarcodeTypeCodabar
    }

    /// <summary>
    /// The Checked script key casts 0, 1 and 2 to these members, and each one selects its own image
    /// in Print. SetData only ever sets the first two.
    /// </summary>
    public enum rmCheckboxState { rmCheckboxStateUnchecked, rmCheckboxStateChecked, rmCheckboxStateUndetermined }

    public enum rmImageSizeMode { rmImageSizeModeNormal, rmImageSizeModeStretched }

    public enum rmImageStyle { rmImageStyleCentered, rmImageStyleStretched }

    public enum rmLineStyle { rmLineStyleSolid, rmLineStyleDash, rmLineStyleDot }

    public enum rmLineEndCapStyle { rmLineEndCapStyleRound, rmLineEndCapStyleSquare }

    public enum rmShapeType { rmShapeTypeRectangle, rmShapeTypeRoundRect, rmShapeTypeCircle }

    public enum rmSubReportType { rmNamed }

    public enum rmPrintOrientation { rmPortrait }

    public enum rmUnitType { rmUnitTypeInches, rmUnitTypeCentimeter }

    public enum rmOutputType { rmOutputTypeWindow, rmOutputTypePrinter, rmOutputTypePDF, rmOutputTypeExcel, rmOutputTypeCSV }

    public enum rmDataStatus { rmInvalidRMFile = -1, rmFileError = -2 }
}
