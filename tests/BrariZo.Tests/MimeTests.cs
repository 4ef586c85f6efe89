/*
 * Round-trips news articles through the MIME and encoding types. One test composes a nested
 * multipart message with a quoted-printable text part and a Base64 attachment, parses it back and
 * composes it once more. Another reads an 8-bit article with no parts and pulls a uuencoded file
 * out of its body. The others check how an encoded mail From list is cut down to one author, and
 * that an X-Face survives encoding and decoding pixel by pixel. The tests share no state.
 */
using System;
using System.Drawing;
using System.Text;
using LANNEVEL.Common.Encoding;
using LANNEVEL.Common.MIME;
using Xunit;

namespace BrariZo.Tests
{
    public class MimeTests
    {
        [Fact]
        public void MultipartArticleWithEncodedSubjectAndAttachmentParsesAndComposesBack()
        {
            // Built as 039 ArticlePost.ParseHtmlArticle builds a post, with a subject escaped as the
            // 025 feed parsers do.
            string strText = "Grüße aus Köln\r\n" + new string('x', 100) + " = gleich\r\n.Punkt";
            // Seed 1 gives the same 300 bytes on every run, so a failed comparison of the
            // attachment can be reproduced.
            byte[] aPicture = new byte[300];
            new Random(1).NextBytes(aPicture);

            // The outer body's boundary must match the one named in the Content-Type header
            // written below, or the parts could not be split on reading.
            Message oBody = new Message("sepA", true);
            Part oAlternatives = new Part();
            // The nested part names its own boundary, distinct from the outer one, so its
            // delimiters are not taken for the outer message's.
            oAlternatives.ContentType = "multipart/alternative; boundary=\"sepB\"";
            oBody.Parts.Add(oAlternatives);
            Part oText = new Part();
            oText.ContentType = "text/plain; charset=utf-8";
            // Quoted-printable has to carry the umlauts, the literal '=' and a line longer than
            // its 76-character limit; the read-back below shows the escapes and soft breaks are
            // undone.
            oText.EncodingType = EncodingType.QuotedPrintable;
            oText.Data = oText.Encoding.GetBytes(strText);
            oAlternatives.Parts.Add(oText);
            Part oHtml = new Part();
            oHtml.ContentType = "text/html; charset=utf-8";
            oHtml.Data = oHtml.Encoding.GetBytes("<p>Grüße</p>");
            // Parts[0] is the same object as oAlternatives, so the HTML part becomes the second
            // alternative.
            oBody.Parts[0].Parts.Add(oHtml);
            Part oAttachment = new Part();
            // The read-back asserts that this lookup gave image/png.
            oAttachment.ContentType = MimeTypes.GetMimeType("/tmp/pic a.png");
            oAttachment.EncodingType = EncodingType.Base64;
            oAttachment.FileName = "pic a.png";
            // The Content-ID keeps its angle brackets and plus sign, and the read-back compares it
            // unchanged.
            oAttachment.ContentID = "<pic+a.png>";
            oAttachment.Data = aPicture;
            oBody.Parts.Add(oAttachment);

            string strSubject = "Grüße aus Köln über die Brücke zum Domplatz und zurück";
            string strArticle = "From: =?iso-8859-1?Q?J=F6rg_M=FCller?= <joerg@example.com>\r\n"
                + "Subject: " + MessageEncoder.EscapeHeader(strSubject, false) + "\r\n"
                + "Content-Type: multipart/mixed; boundary=\"sepA\"\r\n\r\n"
                + Encoding.ASCII.GetString(oBody.ToString(false, true));
            // Both the escaped subject and the encoded body must leave the article 7-bit;
            // Encoding.ASCII.GetString above would turn any 8-bit byte into '?'.
            Assert.DoesNotContain("ü", strArticle);

            // Read back as 026 ClientNewsArticle reads a UTF-8 article.
            Message oMessage = new Message(Encoding.UTF8.GetBytes(strArticle));
            string strName, strEMail;
            // DecodeAddress is static and works on a raw header value, so it is called on the From
            // string itself.
            Message.DecodeAddress("=?iso-8859-1?Q?J=F6rg_M=FCller?= <joerg@example.com>", out strName, out strEMail);
            Assert.Equal("Jörg Müller", strName);
            Assert.Equal("joerg@example.com", strEMail);
            // Index 1 after splitting on '\n' is the Subject line; Substring(9) drops the nine
            // characters of "Subject: " and TrimEnd removes the '\r' that the split leaves behind.
            Assert.Equal(strSubject, MessageEncoder.UnescapeHeader(strArticle.Split('\n')[1].Substring(9).TrimEnd('\r'), false));

            // Two top-level parts: the alternative container and the attachment. The text and HTML
            // parts sit one level below.
            Assert.Equal(2, oMessage.Parts.Count);
            Part oReadAlternatives = oMessage.Parts[0];
            Assert.False(oReadAlternatives.IsAttachment);
            Assert.StartsWith("multipart/alternative", oReadAlternatives.ContentType);
            Assert.Equal(2, oReadAlternatives.Parts.Count);
            // Part.ToString gives the decoded text, so this checks both the transfer decoding and
            // the charset.
            Assert.Equal(strText, oReadAlternatives.Parts[0].ToString());
            Assert.Equal("<p>Grüße</p>", oReadAlternatives.Parts[1].ToString());
            Part oReadAttachment = oMessage.Parts[1];
            Assert.True(oReadAttachment.IsAttachment);
            Assert.Equal("image/png", oReadAttachment.ContentType);
            Assert.Equal("pic a.png", oReadAttachment.FileName);
            Assert.Equal("<pic+a.png>", oReadAttachment.ContentID);
            Assert.Equal(aPicture, oReadAttachment.Data);

            // The parsed message composes back to the same content.
            Message oAgain = new Message(oMessage.ToString(true, true));
            Assert.Equal(strText, oAgain.Parts[0].Parts[0].ToString());
            Assert.Equal(aPicture, oAgain.Parts[1].Data);
        }

        [Fact]
        public void EightBitArticleKeepsItsCharsetAndGivesUpItsUuencodedFile()
        {
            // 026 hands an article without a declared charset over as text with its body encoding.
            string strArticle = "Subject: Katze\r\n\r\nCafé:\r\nbegin 644 cat.txt\r\n#0V%T\r\n`\r\nend\r\nEnde";
            // With no Content-Type the article has no parts, and the named charset is used to turn
            // the text into bytes.
            Message oMessage = new Message(strArticle, "iso-8859-1");
            Assert.Equal(0, oMessage.Parts.Count);
            // ToString gives the body after the blank line that ends the headers, which is why it
            // starts with the text line.
            string strBody = oMessage.ToString();
            Assert.StartsWith("Café:", strBody);

            int iFiles = 0;
            // UueMessage enumerates each begin/end block in the text, giving its file name,
            // decoded data and the character range it spans.
            foreach (UueFile oFile in new UueMessage(strBody))
            {
                iFiles++;
                Assert.Equal("cat.txt", oFile.FileName);
                Assert.Equal("Cat", Encoding.ASCII.GetString(oFile.Data));
                // Start and End are inclusive: cutting them out leaves the text around the block.
                Assert.Equal("Café:\r\n\r\nEnde", strBody.Substring(0, oFile.Start) + strBody.Substring(oFile.End + 1));
            }
            // Exactly one block: the "Ende" line after end starts no further file.
            Assert.Equal(1, iFiles);
        }

        [Fact]
        public void MailNameHeaderKeepsFirstMailboxWhenItsEncodedNameHoldsAComma()
        {
            // 032 MailMessage rewrites a mail From list into the one author news allows.
            string strNews = MessageEncoder.MailToNewsName("=?utf-8?Q?M=C3=BCller,_J=C3=B6rg?= <j@example.com>, other@example.com");

            string strName, strEMail;
            // The comma sits inside the encoded word, so the list must not be split at commas
            // before decoding. The asserts show that the whole name and address of the first
            // mailbox survive and that the second mailbox is dropped.
            Message.DecodeAddress(strNews, out strName, out strEMail);
            Assert.Equal("Müller, Jörg", strName);
            Assert.Equal("j@example.com", strEMail);
            Assert.DoesNotContain("other", strNews);
        }

        [Fact]
        public void XFaceEncodesAndDecodes()
        {
            // 48 by 48 is the X-Face size, and the decoded bitmap is asserted to have the same
            // size.
            using (Bitmap oAvatar = new Bitmap(48, 48))
            {
                using (Graphics oGraphics = Graphics.FromImage(oAvatar))
                {
                    oGraphics.Clear(Color.White);
                    // An ellipse with a white square cut out of it gives black and white areas
                    // both inside and outside the shape, so the pixel check tests more than a
                    // uniform image.
                    oGraphics.FillEllipse(Brushes.Black, 5, 5, 35, 30);
                    oGraphics.FillRectangle(Brushes.White, 15, 15, 5, 5);
                }
                string strFace = XFaceEncoder.EncodeXFace(oAvatar);
                // The face uses only printable ASCII from '!' to '~', with no spaces, so it can
                // stand as a header value.
                Assert.Matches("^[!-~]+$", strFace);

                using (Bitmap oFace = XFaceEncoder.DecodeXFace(strFace))
                {
                    Assert.Equal(48, oFace.Width);
                    Assert.Equal(48, oFace.Height);
                    for (int y = 0; y < 48; y++)
                    {
                        for (int x = 0; x < 48; x++)
                        {
                            // Pixels are compared only by whether their brightness is below 0.5,
                            // so each pixel's black or white must survive, not its exact colour.
                            bool bBlack = oAvatar.GetPixel(x, y).GetBrightness() < 0.5f;
                            Assert.Equal(bBlack, oFace.GetPixel(x, y).GetBrightness() < 0.5f);
                        }
                    }
                }
                // Header folding is white space; a stray character or a value too long for one face
                // is no face.
                Assert.NotNull(XFaceEncoder.DecodeXFace(strFace.Insert(10, "\r\n ")));
                // DecodeXFace signals a bad value by returning null rather than by throwing.
                Assert.Null(XFaceEncoder.DecodeXFace(strFace + "ä"));
                Assert.Null(XFaceEncoder.DecodeXFace(strFace + strFace));
            }
        }
    }
}
