/*
 * Holds the help window's content as one hard-coded RTF document, which HelpForm assigns to its
 * rich text box's Rtf property when the form is constructed. The document declares a single
 * Calibri font and one bullet list definition, then five bold-headed sections: a notice and
 * disclaimer, usage steps, the screens, the expected spreadsheet layout, and the MIT license text.
 * Nothing in it is computed, so changing the help means editing this string directly. The result
 * must remain valid RTF, because the rich text box rejects malformed RTF with an exception when it
 * is assigned.
 */
using System;
using System.Linq;

namespace Zenmetor.AAS.Mnestix.EtlDemonstrator.DemonstratorApp.Help
{
    /// <summary>
    /// ExcelHelpRtf is a verbatim string, so RTF control words keep their single backslashes and
    /// every literal double quote in the text is written as a doubled quote. Braces must stay
    /// balanced: the font table, list table, list override table and license block each open and
    /// close inside the outer rtf group, and the last brace closes the document. Bullet paragraphs
    /// reuse list override 1 (ls1) with a bullet symbol, while the example table rows are plain
    /// text separated by line breaks, so their column alignment depends only on the spaces typed.
    /// The spreadsheet rules described here are prose and are not checked by this class.
    /// </summary>
    public static class HelpContent
    {
        // You could replace the hard-coded RTF with either
        // your resource string, or reading an .rtf from disk.
        public static string ExcelHelpRtf = @"{\rtf1\ansi\deff0
{\fonttbl{\f0\fcharset0 Calibri;}}

{\listtable
{\list\listtemplateid1\listsimple
{\listlevel\levelnfc23\levelnfcnindent\leveljc0\levelfollow0\levelstartat1
{\leveltext \'02\'B7}{\levelnumbers \'01'}
\fi-360\li720}
{\listname ;}\listid1}
}
{\listoverridetable
{\listoverride\listid1\listoverridecount0\ls1}
}

\pard\sa200\sl276\slmult1\f0

\b 1. Important Notice & Disclaimer \b0\par
\pard\sa100\li0\fi0
Please read the following statements carefully before using the Mnestix ETL Demonstrator:\par

\pard\li720\fi-360\sa100\ls1\ilvl0\tx720
\bullet This demonstration software is provided strictly for educational and testing purposes; it is not designed for production use.\par

\pard\li720\fi-360\sa100\ls1\ilvl0\tx720
\bullet Depending on the DPP (Digital Product Passport) infrastructure (API) to which you upload data, your data may become publicly visible.\par

\pard\li720\fi-360\sa100\ls1\ilvl0\tx720
\bullet If the chosen infrastructure is a test or publicly shared environment, it is possible that your data or the environment itself could be removed or altered at any time without prior notice.\par

\pard\li720\fi-360\sa100\ls1\ilvl0\tx720
\bullet The software is provided \b AS IS\b0, without warranty of any kind, under the terms of the MIT License. Please see Chapter 5 for the full license text.\par

\pard\sa200\sl276\slmult1
\par

\b 2. How to Use the App \b0\par
\pard\sa100\li0\fi0
Below is a quick guide to operating the Mnestix ETL Demonstrator:\par

\pard\li720\fi-360\sa100\ls1\ilvl0\tx720
\bullet Select Excel File to choose your .xlsx or .xls.\par

\pard\li720\fi-360\sa100\ls1\ilvl0\tx720
\bullet Then click Load Data to read and validate your Excel content.\par

\pard\li720\fi-360\sa100\ls1\ilvl0\tx720
\bullet To refresh submodel definitions from Mnestix, click Load Submodels.\par

\pard\li720\fi-360\sa100\ls1\ilvl0\tx720
\bullet Finally, create Digital Product Passports (DPPs) by clicking Save DPP.\par

\pard\sa200\sl276\slmult1
\par

\b 3. Screens Explained \b0\par
\pard\sa100\li0\fi0
The application provides several key screens:\par

\pard\li720\fi-360\sa100\ls1\ilvl0\tx720
\bullet \b Main Screen:\b0  Houses buttons for loading submodels, selecting/loading Excel data, and saving DPPs.\par

\pard\li720\fi-360\sa100\ls1\ilvl0\tx720
\bullet \b Products View:\b0  Displays loaded products in a tree structure. Each product node shows ID, Name, Type. Submodel nodes list fields and values. Invalid rows are highlighted or skipped.\par

\pard\li720\fi-360\sa100\ls1\ilvl0\tx720
\bullet \b Templates View:\b0  Shows the submodel templates retrieved from Mnestix, including their name (displayName) and ID, plus mapping variables used to create a DPP.\par

\pard\sa200\sl276\slmult1
\par

\b 4. Excel File Format Explained \b0\par
\pard\sa100\li0\fi0
For successful data loading and DPP creation, structure your Excel file as follows:\par

\pard\li720\fi-360\sa100\ls1\ilvl0\tx720
\bullet \b Products Worksheet:\b0\par
\pard\li1440\fi-360\sa100
- Columns ID, Name, Type are mandatory.\par
- Each row defines a unique product.\par

\pard\li720\fi-360\sa100\ls1\ilvl0\tx720
\bullet \b Submodel Worksheets \b0 (e.g., Mechanics, Electronics):\par
\pard\li1440\fi-360\sa100
- Must have columns ID (matching the Products sheet) and Template.\par
- Additional columns hold submodel variables.\par

\pard\li720\fi-360\sa100\ls1\ilvl0\tx720
\bullet \b Validation:\b0\par
\pard\li1440\fi-360\sa100
- Any submodel row with unknown ID or missing Template is skipped.\par
- The Products sheet is mandatory or the file is invalid.\par

\pard\li720\fi-360\sa100\ls1\ilvl0\tx720
\bullet \b Example Layout:\b0\par
\pard\li1440\fi-360\sa100
Products\line
| ID | Name         | Type      |\line
| P1 | Product One  | Physical  |\line
| P2 | Product Two  | Virtual   |\line
\line
Submodel (Mechanics)\line
| ID | Template  | Length | Width |\line
| P1 | TemplateA | 100    | 50    |\line
| P2 | TemplateA | 200    | 80    |\line
| P3 | TemplateB | 150    | 60    |\line

\pard\sa200\sl276\slmult1
\par

\b 5. MIT License \b0\par
\pard\sa100\li0\fi0
The following license applies to this software:\par

\pard\sa100\li0\fi0
{\f0
MIT License\line
\line
Permission is hereby granted, free of charge, to any person obtaining a copy\line
of this software and associated documentation files (the \""Software\""), to deal\line
in the Software without restriction, including without limitation the rights\line
to use, copy, modify, merge, publish, distribute, sublicense, and/or sell\line
copies of the Software, and to permit persons to whom the Software is\line
furnished to do so, subject to the following conditions:\line
\line
The above copyright notice and this permission notice shall be included in all\line
copies or substantial portions of the Software.\line
\line
THE SOFTWARE IS PROVIDED \""AS IS\"", WITHOUT WARRANTY OF ANY KIND, EXPRESS OR\line
IMPLIED, INCLUDING BUT NOT LIMITED TO THE WARRANTIES OF MERCHANTABILITY,\line
FITNESS FOR A PARTICULAR PURPOSE AND NONINFRINGEMENT. IN NO EVENT SHALL THE\line
AUTHORS OR COPYRIGHT HOLDERS BE LIABLE FOR ANY CLAIM, DAMAGES OR OTHER\line
LIABILITY, WHETHER IN AN ACTION OF CONTRACT, TORT OR OTHERWISE, ARISING FROM,\line
OUT OF OR IN CONNECTION WITH THE SOFTWARE OR THE USE OR OTHER DEALINGS IN THE\line
SOFTWARE.\line
}\par
}
";
    }
}
