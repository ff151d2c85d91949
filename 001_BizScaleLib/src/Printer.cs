/*
 * Declares what a printer wrapper offers on top of Device: type and health queries, mode, paper
 * and label settings, cutting and feeding, and printing text and images. Each returns an int
 * status, which SNBCPrinter derives from its native library's codes.
 */
namespace BizScaleLib
{
    public abstract class Printer:Device 
    {
        public abstract int GetPrinterType();
        public abstract int SetPrinterMode(int mode);
        public abstract int SetPaperType(int paperType);
        public abstract int SetPaperWidth(int width);
        public abstract int LearningMode();
        public abstract int SetLabelOffset(int offsetValue);
        public abstract int SetReversingDistance(int length);
        public abstract int CheckPrinterHeadTemperature();
        public abstract int CheckHealth();
        public abstract int CutPaper(int mode, int distance);
        public abstract int FeedLine();
        public abstract int PrintText(string text, int fontSize, int fontType, int fontStyle);
        public abstract int PrintImage(string imageFile);
        public abstract int SetLabelLayout(string xmlFile);
        public abstract int PrintImageOnLabel(string imgFile);
    }
}
