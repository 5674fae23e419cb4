/*
 * Builds preset Windows Forms pieces that share one Tahoma 12-pixel font and zero padding: a form,
 * a label, a picture box and a table layout panel, each set up in its constructor through a
 * private Standard_Init. The form and panel constructors leave layout suspended, so the caller
 * adds child controls and then calls their Custom_ResumeLayout. Labels and picture boxes attach
 * themselves to a parent, either at a point or in a table cell with spans. Utils_Graphics turns
 * embedded resource objects into images and returns new bitmaps for resized, shifted, zoomed or
 * captured-screen pictures. SerialDrv_Config only carries serial-link settings with defaults.
 */
using System;
using System.IO;
using System.Linq;
//
using System.Drawing;
using System.Drawing.Text;
using System.Drawing.Imaging;
using System.Collections.Generic;
using System.Reflection;
using System.Resources;
//
using System.Windows.Forms;


//************************* Custom_Form ****************************

public class Custom_Form : Form
{
    /// <summary>
    /// Builds the form with its minimum and maximum sizes. The flag is set only after Standard_Init
    /// returns, so any exception inside it leaves the flag false, and the finally block disposes
    /// the half-built form before the exception propagates.
    /// </summary>
    public Custom_Form(System.Drawing.Size size_min, Size size_max)
    {
        bool disposing = false;
        try
        {
            Standard_Init(size_min, size_max);
            disposing = true;

        }
        finally  //ensure dispose in a constructor
        {
            if (!disposing)
            {
                base.Dispose(true);
            }
        }
    }


    /// <summary>
    /// Layout is suspended here and never resumed, so Custom_ResumeLayout must be called once the
    /// children are added. The form starts hidden and centred on screen. With AutoScaleMode.Font,
    /// the 7x14 AutoScaleDimensions are the font size that layout scaling is measured against.
    /// </summary>
    void Standard_Init(System.Drawing.Size size_min, Size size_max)
    {
        SuspendLayout();

        //----DESIGNER CODE BELOW---------------------------
        AllowDrop = false;
        AutoScaleMode = AutoScaleMode.Font;
        AutoScaleDimensions = new SizeF(7, 14);
        this.AutoSize = false;
        ControlBox = true;
        DoubleBuffered = true;
        Font = new Font("Tahoma", 12f, FontStyle.Regular, GraphicsUnit.Pixel, 0);
        MinimumSize = size_min;
        MaximumSize = size_max;
        Padding = new Padding(0, 0, 0, 0);
        ShowIcon = false;
        StartPosition = FormStartPosition.CenterScreen;
        Visible = false;
        //----DESIGNER CODE ABOVE---------------------------
    }

    /// <summary>
    /// Passing false defers the layout pass instead of running it now.
    /// </summary>
    public void Custom_ResumeLayout()
    {
        //ENSURES THE FORM MUST BE SUSPENDED BY THE DESIGN CODE 'SuspendLayout()' ABOVE
        this.ResumeLayout(false);
    }


    /// <summary>
    /// Sets the client area to an exact size. The border is the outer size minus the client size.
    /// For example, an 816x639 form with an 800x600 client has a 16x39 border, so a requested
    /// 640x480 gives a 656x519 outer size. For Fixed, that outer size becomes MinimumSize and
    /// MaximumSize, so the form can be neither shrunk nor enlarged; other types leave both limits
    /// as they are.
    /// </summary>
    public void Custom_ClientSize_Set(Size size, CF_SIZE_TYPE size_type)
    {
        Size border_size = Size - ClientSize;
        int new_width = size.Width + border_size.Width;
        int new_height = size.Height + border_size.Height;
        Size temp;

        switch (size_type)
        {
            case CF_SIZE_TYPE.Fixed:

                temp = new Size(new_width, new_height);
                MinimumSize = temp;
                temp = new Size(new_width, new_height);
                MaximumSize = temp;
                break; //NB!!! ANY oTHER Custom_Form_SizeType (Other than 'Fixed', wont have their MinamumSize/MaximumSize  set
        }

        ClientSize = size;  //NB!!! MUST be done after Form MinamumSize/MaximumSize is set HERE
    }
}
//************************* Custom_Label ****************************


public class Custom_Label : Label
{

    /// <summary>
    /// When true, OnPaint draws the text rotated instead of using the normal label painting. Only
    /// Custom_LabelIsVertical sets it, and nothing clears it.
    /// </summary>
    bool is_vertical = false;

    /// <summary>
    /// Places the label at a pixel location inside a plain panel. The label is added to its parent
    /// before Standard_Init, and Location is set afterwards. As in the other constructors, the flag
    /// disposes the label if any step throws.
    /// </summary>
    public Custom_Label(string text, Panel parent_panel, int location_x, int location_y)
    {
        bool disposing = false;
        try
        {
            //IMPORTANT TO KEEP THE ORDER OF THESE LINES!!!
            if (parent_panel != null)
            {
                parent_panel.Controls.Add(this);
            }

            Standard_Init(text, DockStyle.None, ContentAlignment.MiddleLeft);
            Location = new Point(location_x, location_y);
            disposing = true;

        }
        finally  //ensure dispose in a constructor
        {
            if (!disposing)
            {
                base.Dispose(true);
            }
        }
    }

    /// <summary>
    /// Puts the label in one table cell with the given spans and docks it to fill that cell.
    /// Controls.Add takes the column before the row. This is the placement vertical drawing needs,
    /// because OnPaint reads the label's row and column back from this parent.
    /// </summary>
    public Custom_Label(string text, TableLayoutPanel parent_tlp, int tlp_row, int tlp_col, int tlp_row_span, int tlp_col_span, ContentAlignment text_alignment)
    {
        bool disposing = false;
        try
        {
            //IMPORTANT TO KEEP THE ORDER OF THESE LINES!!!
            if (parent_tlp != null)
            {
                parent_tlp.Controls.Add(this, tlp_col, tlp_row);
                parent_tlp.SetRowSpan(this, tlp_row_span);
                parent_tlp.SetColumnSpan(this, tlp_col_span);
            }

            Standard_Init(text, DockStyle.Fill, text_alignment);

            disposing = true;

        }
        finally  //ensure dispose in a constructor
        {
            if (!disposing)
            {
                base.Dispose(true);
            }
        }
    }

    /// <summary>
    /// Builds an unparented label at a given location and size; the caller must add it to a
    /// container.
    /// </summary>
    public Custom_Label(string text, System.Drawing.Point location, System.Drawing.Size size, ContentAlignment text_alignment)
    {
        bool disposing = false;
        try
        {
            Standard_Init(text, DockStyle.None, text_alignment);
            Location = location;
            Size = size;
            disposing = true;

        }
        finally  //ensure dispose in a constructor
        {
            if (!disposing)
            {
                base.Dispose(true);
            }
        }
    }

    /// <summary>
    /// Turns on vertical drawing. Refresh invalidates and repaints at once, so the rotated text
    /// replaces the normal text without waiting for the next paint.
    /// </summary>
    public void Custom_LabelIsVertical()
    {
        is_vertical = true;
        Refresh();  //NB!!!!
    }

    /// <summary>
    /// Zero margin keeps a docked label flush with its table cell, which the cell-centred drawing
    /// in OnPaint relies on.
    /// </summary>
    void Standard_Init(string text, DockStyle dock_style, ContentAlignment text_alignment)
    {
        //----DESIGNER CODE BELOW---------------------------
        Text = text;
        AllowDrop = false;
        AutoSize = true;
        Dock = dock_style;
        Font = new Font("Tahoma", 12f, FontStyle.Regular, GraphicsUnit.Pixel, 0);
        Margin = new Padding(0, 0, 0, 0); //must include this
        Padding = new Padding(0, 0, 0, 0);
        TextAlign = text_alignment;
        //----DESIGNER CODE ABOVE---------------------------
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        if (is_vertical == true)
        {
            string text = this.Text;
            Brush text_brush = new SolidBrush(this.ForeColor);
            // Precondition: a vertical label must sit directly in a TableLayoutPanel, because the
            // centre point comes from that parent's row heights and column widths.
            TableLayoutPanel parent_tlp = this.Parent as TableLayoutPanel; //NB!!! MUST BE 'PARENTED'

            int row = parent_tlp.GetRow(this);
            int col = parent_tlp.GetColumn(this);

            //locate the midddle_axis on the column.
            float middle_height_axis = parent_tlp.GetRowHeights()[row] / 2;
            // Both halves use integer division before becoming float, and they use only the
            // label's own row and column, not its spans. For example, a cell 31 wide and 120 high
            // gives a centre of (15, 60).
            float middle_width_axis = parent_tlp.GetColumnWidths()[col] / 2;

            // The width is measured with the label font so the string can be centred along its
            // length; the font height gives its thickness.
            float text_width = e.Graphics.MeasureString(text, this.Font).Width;  //for the label width
            float text_height = this.Font.Height;                    //for the label height

            //move the graphics to the selected rectangle end points - ###TRIAL and ERROR
            e.Graphics.TranslateTransform(middle_width_axis + (-2), middle_height_axis); //Horizontal Adjustment???
            // The origin is first moved to the cell centre, 2 pixels left of the column middle.
            // Turning by 270 degrees then makes the text read bottom to top. Drawing at minus half
            // the width and minus half the height centres the text on that origin, so text 80 wide
            // spans from 40 above the centre to 40 below it.
            e.Graphics.RotateTransform(270);  //270[degrees] rotation for the text

            //-width/2 (for start nudging to the right of axis)
            //-height/2 (for start nudging to the left of axis)

            e.Graphics.DrawString(text, this.Font, text_brush, -text_width / 2, -text_height / 2);

            // A new brush is created on every vertical paint and released here once the text is
            // drawn.
            text_brush.Dispose();
        }
        else
        {
            base.OnPaint(e);
        }

    }
}

//************************** Utils_Graphics ***********************

public partial class Utils_Graphics
{
    /* ######---THIS CLASS IS FOR .RESX MANIPULATION"S
     * 
     * NB!!! Ensure all the resources have unique names
     */

    //##############################IMAGE SHOWING METHODS #####################################


    public static void PictureBox_LoadFromResx(string resx_name, string image_name, PictureBox picture_box)
    {
        // Shows a resource image in a picture box, zoomed to fit. A null or empty image name
        // clears the box. Otherwise both names are cut to bare file names, so "Images/logo.png"
        // becomes "logo". The object found may be an Image, which is used as is, or a byte array,
        // which is decoded through a memory stream. Any other object leaves the box empty. A null
        // lookup also leaves it empty and shows a message box naming the image and resx.
        Image image;
        Object o = null;
        image = null;
        Byte[] bytes = null;
        MemoryStream ms = null;

        if (image_name == null || image_name.Length == 0)
        {
            picture_box.Image = null;
        }
        else
        {
            //##NB!!! - names odd-names require a hyphen/underscore to access
            resx_name = Path.GetFileNameWithoutExtension(resx_name);
            image_name = Path.GetFileNameWithoutExtension(image_name);

            o = Resource_GetObject(resx_name, image_name);
            image = null;
            if (o != null)
            {

                image = o as Image;

                if (image == null)
                {
                    bytes = o as Byte[];
                    if (bytes != null)
                    {
                        // The stream stays open because an image decoded by Image.FromStream needs
                        // its stream for as long as the image is used.
                        ms = new MemoryStream(bytes);
                        image = Image.FromStream(ms);
                    }
                }
            }
            else
            {
                string message = "Trying to load" + "\r\n" + image_name + "\r\n" + " from " + "\r\n" + resx_name + ".resx";
                MessageBox.Show(message, "Unexpected Error", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }

            picture_box.SizeMode = PictureBoxSizeMode.Zoom;
            picture_box.Image = image;
        }
    }


    /// <summary>
    /// Finds the resx among this assembly's embedded resources by its bare name, with or without a
    /// namespace before it, and returns the named object from it. A missing resx or object gives
    /// null.
    /// </summary>
    public static Object Resource_GetObject(string resx_name, string object_name)
    {
        Assembly assembly = typeof(Utils_Graphics).Assembly;
        foreach (string resource_name in assembly.GetManifestResourceNames())
        {
            if (resource_name == resx_name + ".resources" || resource_name.EndsWith("." + resx_name + ".resources"))
            {
                ResourceManager resource_manager = new ResourceManager(Path.GetFileNameWithoutExtension(resource_name), assembly);
                return resource_manager.GetObject(object_name);
            }
        }
        return null;
    }

    /// <summary>
    /// Loads a resource image, an Image or the bytes of one, resized to size with its aspect ratio
    /// kept; Size.Empty keeps its own size. A missing image gives null.
    /// </summary>
    public static Image Image_LoadFromResx(string resx_name, string image_name, Size size)
    {
        Object o = Resource_GetObject(Path.GetFileNameWithoutExtension(resx_name), Path.GetFileNameWithoutExtension(image_name));
        Image image = o as Image;
        Byte[] bytes = o as Byte[];

        if (image == null && bytes != null)
        {
            image = Image.FromStream(new MemoryStream(bytes));
        }
        return Image_Resize(image, size, UG_KEEP_ASPECT_RATIO.YES);
    }

    public static SizeF String_MeasureSize(string text, Font font)
    {
        using (Bitmap bitmap = new Bitmap(1, 1))
        using (Graphics graphics = Graphics.FromImage(bitmap))
        {
            return graphics.MeasureString(text, font);
        }
    }

    //##############################################################################
    public static Image Image_LoadFromResx(string resx_name, string image_name)
    {
        Image i = Image_LoadFromResx(resx_name, image_name, Size.Empty);
        return i;
    }


    /// <summary>
    /// Scales each side by its percentage of the source size, so a 400x300 source at 50% gives
    /// 200x150; equal percentages keep the aspect ratio.
    /// </summary>
    public static Image Image_Resize(Image src_image, float width_percent, float height_percent)
    {
        Image destination_image;
        Size size;
        size = new Size();

        size.Width = (int)((width_percent / 100.0) * src_image.Size.Width);
        size.Height = (int)((height_percent / 100.0) * src_image.Size.Height);

        destination_image = Image_Resize(src_image, size, UG_KEEP_ASPECT_RATIO.NO);
        return destination_image;

    }


    /// <summary>
    /// Returns a new bitmap of the target size with the source stretched into it. An empty or
    /// non-positive target, or a null source, returns the source instance itself, so a caller
    /// cannot assume it received a new image.
    /// </summary>
    public static Image Image_Resize(Image src_image, Size size, UG_KEEP_ASPECT_RATIO keep_aspect_ratio)
    {

        //Below is an extremely high quality resize function for .NET GDI+//
        //1) Graphics.InterpolationMode is set to HighQualityBicubic
        //2) Graphics.PixelOffSetMode is set to Half (prevents color bleeding on border)
        Graphics graphic;
        Bitmap destination_bitmap = null;
        graphic = null;

        if (size.IsEmpty == true || size.Height < 1 || size.Width < 1 || src_image == null)
        {
            return src_image;
        }


        else
        {
            // Only one target side is shrunk, by the source ratio. A 300x600 source with a 200x200
            // target is taller than wide, so the ratio is 2 and the width becomes 100, giving
            // 100x200. A square source takes the second branch with a ratio of 1 and keeps the
            // target as given.
            if (keep_aspect_ratio == UG_KEEP_ASPECT_RATIO.YES)
            {
                //Vertical
                if (src_image.Size.Height > src_image.Size.Width)
                {
                    float aspect_ratio = (float)src_image.Size.Height / (float)src_image.Size.Width;
                    size.Width = (int)((float)size.Width / aspect_ratio);
                }

                //Horizontal
                else
                {
                    float aspect_ratio = (float)src_image.Size.Width / (float)src_image.Size.Height;
                    size.Height = (int)((float)size.Height / aspect_ratio);
                }

            }

            destination_bitmap = new Bitmap(size.Width, size.Height);
            if (src_image != null)
            {
                using (graphic = Graphics.FromImage(destination_bitmap))
                {
                    graphic.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                    graphic.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.Half;
                    graphic.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceOver;
                    graphic.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;

                    // The source rectangle covers the whole source and the destination covers the
                    // whole new bitmap, so the image fills it; any aspect correction has to happen
                    // in the target size above.
                    RectangleF src_rect = new RectangleF(new PointF(0.0f, 0.0f), new SizeF(src_image.Size));
                    RectangleF dst_rect = new RectangleF(new PointF(0.0f, 0.0f), new SizeF(size));

                    graphic.DrawImage(src_image, dst_rect, src_rect, GraphicsUnit.Pixel);
                }
            }
        }

        return destination_bitmap;
    }

    //#################################################################################################################
    public static Image Image_Offset(Image src_image, int x_offset, int y_offset, Color infill_colour)
    {

        // Returns a new bitmap the same size as the source, filled with infill_colour, with the
        // source drawn shifted. Pixels pushed past an edge are cut off. For example, a 100x100
        // image with x_offset 10 shows infill in its left 10 columns and loses its right 10.
        Graphics graphic;

        graphic = null;
        Bitmap destinationImage = new Bitmap(src_image.Width, src_image.Height);
        using (graphic = Graphics.FromImage(destinationImage))
        {
            graphic.Clear(infill_colour);
            graphic.DrawImage(src_image, x_offset, y_offset);
        }
        return destinationImage;
    }

    //#################################################################################################################
    public static Image Image_Zoom(Image src_image, float x_zoom_factor, float y_zoom_factor, Color border_colour)
    {

        //NB$$$ - Simple zoom function occurs from the centre of the picture frame
        //NB$$$ - If an image is larger than the picture frame, you see only a center segment of the image.

        Graphics graphic;
        // The zoom factors are percentages applied around the centre, and the result always keeps
        // the source size. At 200 on a 400x300 source, the drawn size is 800x600 at (-200, -150),
        // so only the central 400x300 shows. At 50, it is 200x150 at (100, 75) with border_colour
        // around it. A null source returns null.
        Bitmap destinationImage = null;
        graphic = null;
        if (src_image == null)
        {
            return null;
        }

        else
        {
            //###################TRIAL CO-OORDINATES####TRIAL AND ERROR##############################'
            int zoom_width = (int)((float)src_image.Width * (x_zoom_factor / 100.0));
            int zoom_height = (int)((float)src_image.Height * (y_zoom_factor / 100.0));
            destinationImage = new Bitmap(src_image.Width, src_image.Height);

            using (graphic = Graphics.FromImage(destinationImage))
            {
                graphic.Clear(border_colour);

                int x = ((int)src_image.Width - zoom_width) / 2;
                int y = ((int)src_image.Height - zoom_height) / 2;

                graphic.DrawImage(src_image, new RectangleF(x, y, (int)zoom_width, (int)zoom_height), new RectangleF(0, 0, src_image.Width, src_image.Height), GraphicsUnit.Pixel);
            }
            return destinationImage;
        }
    }
    //#################################################################################################################
    //#################################################################################################################

    public static Bitmap Capture_Screen_OfForm_To_Bitmap(Form form)
    {
        // Copies the whole screen holding the form, not just the form, into a new bitmap of that
        // screen's size. The source point is the screen's Bounds location, which on a second
        // monitor can be non-zero, such as (1920, 0), while the copy lands at the bitmap's top
        // left. The caller owns the returned bitmap.
        Bitmap bitmap;
        Graphics graphics;
        Screen associate_screen = null;
        bitmap = null;
        graphics = null;

        associate_screen = Screen.FromControl(form);
        bitmap = new Bitmap(associate_screen.Bounds.Width, associate_screen.Bounds.Height);

        graphics = Graphics.FromImage(bitmap);
        Size size = bitmap.Size;
        Point top_left = new Point(0, 0);
        Point bounds = associate_screen.Bounds.Location;
        graphics.CopyFromScreen(bounds, top_left, size);
        graphics.Dispose();

        return bitmap;
    }
    //#################################################################################################################

    public static ImageCodecInfo GetEncoderInfo(ImageFormat format)
    {
        // Searches the installed encoders in order for one whose FormatID matches the format's
        // Guid and returns the first match, or null when none matches.
        int i;
        ImageCodecInfo[] codecs = null;
        codecs = null;

        codecs = ImageCodecInfo.GetImageEncoders();
        for (i = 0; i < codecs.Length; i++)
        {
            if (codecs[i].FormatID == format.Guid)
            {
                return codecs[i];
            }
        }

        return null;
    }

    //#################################################################################################################

    /// <summary>
    /// This method returns the size of the screen on which the form is located.
    /// </summary>
    /// <param name="form">A reference to the form asking for this service.</param>
    /// <returns>A 'Size' filled with the width and height of this screen.</returns>
    public static Size Screen_OfForm_Size_Get(Form form)
    {
        // Uses Bounds rather than WorkingArea, so the size includes the taskbar area.
        Screen associate_screen = null;
        associate_screen = Screen.FromControl(form);
        Size size = new Size(associate_screen.Bounds.Width, associate_screen.Bounds.Height);

        return size;
    }

}

//THIS CLASS HOLDS AN 'PICTURE_BOX OBJECT' linked to images in an '.resx'


public class Custom_PictureBox : PictureBox
{

    /// <summary>
    /// The size passed to the resource loader, taken from the table cell or from the given size. It
    /// stays 0x0 when the table constructor gets no parent.
    /// </summary>
    Size image_size;
    /// <summary>
    /// Every image loaded so far, in load order; Image_Select indexes into this list.
    /// </summary>
    List<Image> images;

    /// <summary>
    /// Puts the picture box in a table cell. image_size must be set before Standard_Init, which
    /// passes it to the loader. It is the starting column's width and row's height, each minus the
    /// padding on both sides. For example, a 100-wide column, a 60-high row and padding 5 give
    /// 90x50. Spans are not included. Margin is set after Standard_Init because Standard_Init sets
    /// a 1-pixel margin.
    /// </summary>
    public Custom_PictureBox(string resx_name, string image_name, TableLayoutPanel parent_tlp, int tlp_row, int tlp_col, int tlp_row_span, int tlp_col_span, int padding)
    {
        images = new List<Image>();

        bool disposing = false;
        try
        {
            SuspendLayout();
            //IMPORTANT TO KEEP THE ORDER OF THESE LINES!!!
            if (parent_tlp != null)
            {
                parent_tlp.Controls.Add(this, tlp_col, tlp_row);
                parent_tlp.SetRowSpan(this, tlp_row_span);
                parent_tlp.SetColumnSpan(this, tlp_col_span);
                image_size.Height = (int)(double)parent_tlp.RowStyles[tlp_row].Height - (padding * 2);
                image_size.Width = (int)(double)parent_tlp.ColumnStyles[tlp_col].Width - (padding * 2);
            }

            Standard_Init(resx_name, image_name);
            Margin = new Padding(padding);
            ResumeLayout();

            disposing = true;
        }
        finally  //ensure dispose in a constructor
        {
            if (!disposing)
            {
                base.Dispose(true);
            }
        }
    }

    /// <summary>
    /// Places the picture box at a point, making it one pixel larger than the image size in each
    /// direction. parent_canvas must be a Control. Standard_Init docks the box to fill and sets
    /// Zoom, so both are changed afterwards: Dock None keeps the given location and size, and
    /// CenterImage shows the image unscaled in the middle.
    /// </summary>
    public Custom_PictureBox(string resx_name, string image_name, object parent_canvas, System.Drawing.Point location, System.Drawing.Size size)
    {
        images = new List<Image>();
        Control parent = null;
        bool disposing = false;
        try
        {
            SuspendLayout();
            Location = location;
            Size = new Size(size.Width + 1, size.Height + 1); ;
            image_size = size;

            if (parent_canvas != null)
            {
                parent = parent_canvas as Control;
                parent.Controls.Add(this);
            }

            Standard_Init(resx_name, image_name);
            this.Dock = DockStyle.None;
            SizeMode = PictureBoxSizeMode.CenterImage;
            ResumeLayout();

            disposing = true;
        }
        finally  //ensure dispose in a constructor
        {
            if (!disposing)
            {
                base.Dispose(true);
            }
        }
    }

    /// <summary>
    /// Only when both names are non-null is an image loaded, shown and stored at index 0. Otherwise
    /// the list stays empty, so Image_Select does nothing until Image_Add is called.
    /// </summary>
    void Standard_Init(string resx_name, string image_name)
    {
        Image image = null;
        if (resx_name != null && image_name !=null) //Allows us to initialize a default picture_box with no image
        {
            image = Utils_Graphics.Image_LoadFromResx(resx_name, image_name, image_size);
            Image = image;
            images.Add(image);
        }
        this.Dock = DockStyle.Fill;

        //----DESIGNER CODE BELOW---------------------------
        Font = new Font("Tahoma", 12f, FontStyle.Regular, GraphicsUnit.Pixel, 0);
        Padding = new Padding(0, 0, 0, 0);
        Margin = new Padding(1, 1, 1, 1);
        //----DESIGNER CODE ABOVE---------------------------

        SizeMode = PictureBoxSizeMode.Zoom;

    }

    /// <summary>
    /// Appends a resource image without showing it. Its index is the list count before the call, so
    /// the first Image_Add after a constructor that loaded an image gets index 1. Null names add
    /// nothing.
    /// </summary>
    public void Image_Add(string resx_name , string image_name)
    {
        Image image = null;
        if (resx_name != null && image_name != null)
        {
            image = Utils_Graphics.Image_LoadFromResx(resx_name, image_name, image_size);
            images.Add(image);
        }
    }
    /// <summary>
    /// Shows a previously loaded image by index. An index at or beyond the list count is ignored,
    /// and the current image stays.
    /// </summary>
    public void Image_Select(int image_idx)
    {

        if (images.Count > image_idx)
        {
            Image = images[image_idx];
        }
    }
}
//########################################### TABLE LAYOUT PANEL #############################

public class Custom_Tlp_Size_Item
{
    /// <summary>
    /// One sizing entry for the table panel. row_idx is the row index in Custom_Row_AdjustSizes and
    /// the column index in Custom_Col_AdjustSizes. size is in pixels for Absolute and is a
    /// percentage for Percent.
    /// </summary>
    public Custom_Tlp_Size_Item(
        int _row_idx,
        SizeType _size_type,
        int _size)
    {
        row_idx = _row_idx;
        size_type = _size_type;
        size = _size;
    }
    public int row_idx;
    public SizeType size_type;
    public int size;
}

public class Custom_TableLayoutPanel : TableLayoutPanel
{
    /// <summary>
    /// Builds a table panel and adds it to parent_form, where it docks to fill. Standard_Init
    /// leaves layout suspended, so the caller adds children and then calls Custom_ResumeLayout.
    /// </summary>
    public Custom_TableLayoutPanel(Form parent_form, int rows, int cols)
    {
        bool disposing = false;
        try
        {
            Standard_Init(rows, cols);
            parent_form.Controls.Add(this);
            disposing = true;
        }
        finally  //ensure dispose in a constructor
        {
            if (!disposing)
            {
                base.Dispose(true);
            }
        }
    }
    /// <summary>
    /// Each row and column starts with an Absolute 30-pixel style, so a grid of 4 rows and 3
    /// columns is 90 wide and 120 high until adjusted.
    /// </summary>
    void Standard_Init(int rows, int cols)
    {
        SuspendLayout();
        //----DESIGNER CODE BELOW---------------------------        
        AutoSize = false;
        this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        this.DoubleBuffered = true;

        RowCount = rows;
        for (int j = 0; j < RowCount; j++)
        { RowStyles.Add(new RowStyle(SizeType.Absolute, 30)); }

        ColumnCount = cols;
        for (int i = 0; i < ColumnCount; i++)
        { ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 30)); }


        Dock = DockStyle.Fill;
        Font = new Font("Tahoma", 12f, FontStyle.Regular, GraphicsUnit.Pixel, 0);
        Padding = new Padding(0, 0, 0, 0);
        Margin = new Padding(0, 0, 0, 0);
        //----DESIGNER CODE ABOVE---------------------------
    }

    //PUBLIC METHODS #########################################

    public void Custom_Row_AdjustSizes(Custom_Tlp_Size_Item[] size_list)
    {
        // Sets the size type and height of each listed row. Each index must be below RowCount,
        // unlisted rows keep their defaults, and a later entry for the same index wins.
        Custom_Tlp_Size_Item item = null;
        foreach (Custom_Tlp_Size_Item size_item in size_list)
        {
            item = size_item;
            RowStyles[item.row_idx].SizeType = item.size_type;
            RowStyles[item.row_idx].Height = item.size;
        }
    }
    /// <summary>
    /// Works like the row version but on columns, reading the column index from row_idx.
    /// </summary>
    public void Custom_Col_AdjustSizes(Custom_Tlp_Size_Item[] size_list)
    {
        Custom_Tlp_Size_Item item = null;
        foreach (Custom_Tlp_Size_Item size_item in size_list)
        {
            item = size_item;
            ColumnStyles[item.row_idx].SizeType = item.size_type;
            ColumnStyles[item.row_idx].Width = item.size;
        }
    }

    /// <summary>
    /// Adds the raw Width of every column style and Height of every row style, each truncated to
    /// int. The total is a pixel size only when all styles are Absolute; a Percent style of 50
    /// simply adds 50. With the defaults, a 4-by-3 grid gives 90x120.
    /// </summary>
    public Size Custom_Size_GetOverall()
    {
        ColumnStyle col_style = null;
        RowStyle row_style = null;
        Size size = new Size(0, 0);

        foreach (ColumnStyle cs in ColumnStyles)  //ALL COLUMNS ADD ON
        {
            col_style = cs;
            size.Width += (int)col_style.Width;
        }
        foreach (RowStyle rs in RowStyles)  //ALL ROWS ADD ON
        {
            row_style = rs;
            size.Height += (int)row_style.Height;
        }

        return size;
    }
    /// <summary>
    /// Resumes without an immediate layout, then PerformLayout runs one pass now, so the cells take
    /// their final sizes at once.
    /// </summary>
    public void Custom_ResumeLayout()
    {
        //ENSURES THE TLP MUST BE SUSPENDED BY THE DESIGN CODE ABOVE
        this.ResumeLayout(false);
        PerformLayout();
    }
}

/// <summary>
/// A plain holder of serial-link settings; nothing here opens a port.
/// </summary>
public class SerialDrv_Config
{

    public string comport;
    public int baudrate;
    public string bit_protocol;
    public System.IO.Ports.Parity parity;
    public System.IO.Ports.StopBits stop_bits;
    public int slave_addr;  //USED ON THE 'ModBus-Serial' port
    public int timeout_ms;
    public int retries;
    /// <summary>
    /// This constructor leaves comport null and parity and stop_bits at their default enum values.
    /// Neither parity nor stop_bits is ever derived from the bit_protocol text.
    /// </summary>
    public SerialDrv_Config(
        int _baudrate,
        string _bit_protocol,       
        int _slave_addr,
        int _timeout_ms,
        int _retries)
    {
       
        baudrate = _baudrate;
        bit_protocol = _bit_protocol;      
        slave_addr = _slave_addr;
        timeout_ms = _timeout_ms;
        retries = _retries;
    }
    /// <summary>
    /// Works like the first constructor, with slave_addr fixed at 1 and comport left null.
    /// </summary>
    public SerialDrv_Config(
        int _baudrate,
        string _bit_protocol,
        int _timeout_ms,
        int _retries)
    {         
        baudrate = _baudrate;
        bit_protocol = _bit_protocol;
        slave_addr = 1;
        timeout_ms = _timeout_ms;
        retries = _retries;
    }
    /// <summary>
    /// Defaults are COM1, 9600 baud, "8N1", slave address 1, a 1000 ms timeout and no retries;
    /// parity and stop_bits stay at their enum defaults here too.
    /// </summary>
    public SerialDrv_Config()
    {
        comport = "COM1";
        baudrate = 9600;
        bit_protocol = "8N1";
        slave_addr = 1;
        timeout_ms = 1000;
        retries = 0;
    }
}
