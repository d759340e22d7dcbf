// Stand-in for Telerik UI for WPF (not served by any registry): RadBarcode drawing a QR code (encoded by QRCoder)
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using QRCoder;

namespace Telerik.Windows.Controls
{
    /// <summary>Dessine Value selon Symbology, avec le texte dessous si ShowText.</summary>
    public class RadBarcode : FrameworkElement
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(string), typeof(RadBarcode),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Symbology accepts only this QRCode type here, so the stub draws nothing but QR codes,
        /// whereas Telerik's RadBarcode also draws linear symbologies such as Code 128 and EAN-13.
        /// </summary>
        public static readonly DependencyProperty SymbologyProperty = DependencyProperty.Register("Symbology", typeof(QRCode), typeof(RadBarcode),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty ShowTextProperty = DependencyProperty.Register("ShowText", typeof(bool), typeof(RadBarcode),
            new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty GridLinesVisibilityProperty = DependencyProperty.Register("GridLinesVisibility", typeof(GridLinesVisibility), typeof(RadBarcode),
            new FrameworkPropertyMetadata(GridLinesVisibility.None, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty GridLinesColorProperty = DependencyProperty.Register("GridLinesColor", typeof(Color), typeof(RadBarcode),
            new FrameworkPropertyMetadata(Colors.LightGray, FrameworkPropertyMetadataOptions.AffectsRender));

        public string Value
        {
            get { return (string)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public QRCode Symbology
        {
            get { return (QRCode)GetValue(SymbologyProperty); }
            set { SetValue(SymbologyProperty, value); }
        }

        public bool ShowText
        {
            get { return (bool)GetValue(ShowTextProperty); }
            set { SetValue(ShowTextProperty, value); }
        }

        public GridLinesVisibility GridLinesVisibility
        {
            get { return (GridLinesVisibility)GetValue(GridLinesVisibilityProperty); }
            set { SetValue(GridLinesVisibilityProperty, value); }
        }

        public Color GridLinesColor
        {
            get { return (Color)GetValue(GridLinesColorProperty); }
            set { SetValue(GridLinesColorProperty, value); }
        }

        /// <summary>Écrit l'image du code, à sa taille affichée, dans le flux avec le codeur donné.</summary>
        public void ExportToImage(Stream stream, BitmapEncoder encoder)
        {
            Size taille = new Size(ActualWidth, ActualHeight);
            DrawingVisual visuel = new DrawingVisual();
            using (DrawingContext dc = visuel.RenderOpen())
            {
                dc.DrawRectangle(Brushes.White, null, new Rect(taille));
                Dessiner(dc, taille);
            }
            RenderTargetBitmap image = new RenderTargetBitmap((int)Math.Ceiling(taille.Width), (int)Math.Ceiling(taille.Height), 96, 96, PixelFormats.Pbgra32);
            image.Render(visuel);
            encoder.Frames.Add(BitmapFrame.Create(image));
            encoder.Save(stream);
        }

        /// <summary>Sans taille donnée, un carré de 150.</summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            double cote = Math.Min(150, Math.Min(availableSize.Width, availableSize.Height));
            return new Size(cote, cote);
        }

        protected override void OnRender(DrawingContext dc)
        {
            Dessiner(dc, new Size(ActualWidth, ActualHeight));
        }

        private void Dessiner(DrawingContext dc, Size taille)
        {
            if (string.IsNullOrEmpty(Value) || Symbology == null)
            {
                return;
            }
            FormattedText texte = ShowText
                ? new FormattedText(Value, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Segoe UI"), 12, Brushes.Black, VisualTreeHelper.GetDpi(this).PixelsPerDip)
                : null;
            List<BitArray> modules = Symbology.Encoder(Value);
            double cote = Math.Min(taille.Width, taille.Height - (texte?.Height ?? 0));
            double pas = cote / modules.Count;
            Pen trait = GridLinesVisibility == GridLinesVisibility.None ? null : new Pen(new SolidColorBrush(GridLinesColor), 0.5);
            for (int ligne = 0; ligne < modules.Count; ligne++)
            {
                for (int colonne = 0; colonne < modules.Count; colonne++)
                {
                    Rect carre = new Rect(colonne * pas, ligne * pas, pas, pas);
                    if (modules[ligne][colonne])
                    {
                        dc.DrawRectangle(Brushes.Black, null, carre);
                    }
                    if (trait != null)
                    {
                        dc.DrawLine(trait, carre.TopLeft, carre.TopRight);
                        dc.DrawLine(trait, carre.TopLeft, carre.BottomLeft);
                    }
                }
            }
            if (texte != null)
            {
                dc.DrawText(texte, new Point(Math.Max(0, (cote - texte.Width) / 2), cote));
            }
        }
    }

    /// <summary>Symbologie QR : mode d'encodage et niveau de correction d'erreur.</summary>
    public class QRCode
    {
        public CodeMode CodeMode { get; set; } = CodeMode.Byte;

        public ErrorCorrectionLevel ErrorCorrectionLevel { get; set; } = ErrorCorrectionLevel.M;

        /// <summary>Matrice des modules (marge comprise) du code de la valeur.</summary>
        internal List<BitArray> Encoder(string valeur)
        {
            // QR codes define four correction levels, L, M, Q and H, but this stub's enum has only
            // M and Q, and any level other than Q is encoded at M; the CodeMode test only sets
            // QRCoder's forceUtf8 flag.
            QRCodeGenerator.ECCLevel niveau = ErrorCorrectionLevel == ErrorCorrectionLevel.Q ? QRCodeGenerator.ECCLevel.Q : QRCodeGenerator.ECCLevel.M;
            return QRCodeGenerator.GenerateQrCode(valeur, niveau, CodeMode == CodeMode.Byte).ModuleMatrix;
        }
    }

    public enum CodeMode
    {
        Byte
    }

    public enum ErrorCorrectionLevel
    {
        M,
        Q
    }

    public enum GridLinesVisibility
    {
        None,
        Both
    }
}
