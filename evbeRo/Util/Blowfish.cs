/*
 * Encrypts or decrypts bytes with a keyed 16-bit stream cipher. The key is a 16-byte buffer built
 * from the password and a default string. For each byte, Assemble runs eight Code steps over the
 * key to get a 16-bit value, and the XOR of its two bytes is applied to the data byte. The plain
 * byte is then XORed into every key byte. All working state lives in fields and is reset at the
 * start of each EncryptDecryptData call, so calls on one instance must not overlap.
 */
using System;
using System.Linq;
using System.Text;

namespace evbeRo.Util
{
    public class Blowfish
    {
        // The key
        private string m_Password;

        // Variables
        private System.UInt16 ax, bx, cx, dx, si, tmp, x1a2, res, i, inter, cfc, cfd, compte;
        private System.Int16 Current;
        private System.UInt16[] x1a0 = new UInt16[8];
        /// <summary>
        /// The 16 key bytes, changed after every processed byte, so the keystream depends on all
        /// earlier plain bytes.
        /// </summary>
        private System.Byte[] cle;

        public Blowfish(string c_Password)
        {
            this.Password = c_Password;
        }

        public String Password
        {
            get
            {
                return m_Password;
            }
            set
            {
                m_Password = value;
            }
        }


        /// <summary>
        /// Output has the same length as Source, and the keystream starts afresh for each call.
        /// </summary>
        public byte[] EncryptData(byte[] Source)
        {
            var Destination = new byte[Source.Length];
            this.EncryptDecryptData(Source, 0, (uint)Source.Length, Destination, 0, true);
            return Destination;
        }
        public byte[] DecryptData(byte[] Source)
        {
            var Destination = new byte[Source.Length];
            this.EncryptDecryptData(Source, 0, (uint)Source.Length, Destination, 0, false);
            return Destination;
        }

        /// <summary>
        /// Sharing one array works because each byte is read before it is written at the same
        /// index.
        /// </summary>
        public void EncryptDataInPlace(byte[] Source)
        {

            this.EncryptDecryptData(Source, 0, (uint)Source.Length, Source, 0, true);
        }

        public void DecryptDataInPlace(byte[] Source)
        {

            this.EncryptDecryptData(Source, 0, (uint)Source.Length, Source, 0, false);
        }


        /// <summary>
        /// Encrypt or decrypt byte array buffer
        /// </summary>
        /// <param name="Source">Which input data to process.</param>
        /// <param name="SourceStartIndex">From which index.</param>
        /// <param name="Length">To which index.</param>
        /// <param name="Destination">Where to put the output.</param>
        /// <param name="DestStartIndex">At which index to put output.</param>
        /// <param name="Encrypt">True to encrypt, false to decrypt.</param>
        public void EncryptDecryptData(byte[] Source, System.UInt32 SourceStartIndex, System.UInt32 Length,
                                        byte[] Destination, System.UInt32 DestStartIndex, Boolean Encrypt)
        {


            // init these ones
            unchecked
            {
                // Resetting these and rebuilding cle below gives every call the same start state,
                // so data must be decrypted in the same chunks, from its start, as it was
                // encrypted.
                si = 0;
                x1a2 = 0;
                i = 0;
            }





            // Get the number of password characters
            int strlen;

            // Default key bytes: a 5-character password replaces bytes 0 to 4, and bytes 5 to 15
            // keep these values. A null password throws at m_Password.Length.
            string sCle = "0123456789012345";
            cle = Encoding.UTF8.GetBytes(sCle);
            // If the length of m_Password is greater than 16, we use only the 16 firsts characters
            strlen = m_Password.Length;
            if (strlen > 16)
            {

                strlen = 16;

            }
            // Encode our password

            byte[] passwordBuffer = Encoding.UTF8.GetBytes(m_Password);
            // strlen counts characters while passwordBuffer holds UTF-8 bytes, so for non-ASCII
            // text the first strlen bytes are copied, not whole characters.
            for (int loopOtp = 0; loopOtp < strlen; loopOtp++)
            {
                // And write it in the key array                
                cle[loopOtp] = passwordBuffer[loopOtp];

            }






            // Until we have to read / write
            for (int index = (int)SourceStartIndex; index < Length; index++)
            {


                Current = Source[index];

                // Example: inter 0x1234 gives cfc 0x12 and cfd 0x34, and the keystream byte is
                // 0x26.
                this.Assemble();
                cfc = (UInt16)(inter >> 8);
                cfd = (UInt16)(inter & 0xff);

                // Both branches feed the plain byte into cle: encryption before XORing, decryption
                // after recovering it, so both sides change the key alike. Swapping the order in
                // either branch breaks decryption.
                if (Encrypt == true)
                {
                    // if code
                    compte = 0;
                    while (compte <= 15)
                    {
                        cle[compte] = (byte)(cle[compte] ^ Current);
                        compte++;
                    }
                    // Both operands fit in 0..255, so the later cast to byte loses nothing.
                    Current = (System.Int16)(Current ^ (cfc ^ cfd));
                }
                else    //Decrypt
                {
                    // if decode
                    Current = (System.Int16)(Current ^ (cfc ^ cfd));
                    compte = 0;
                    while (compte <= 15)
                    {
                        cle[compte] = (byte)(cle[compte] ^ Current);
                        compte++;
                    }
                }

                // Writting data on our line
                Destination[DestStartIndex] = (byte)Current;
                DestStartIndex++;
            }
        }

        /*
        * This procedure returns in the variable "inter" the data 
        * assembled from the key.
        */
        private void Assemble()
        {
            // Init the crypting procedure
            x1a0[0] = (UInt16)((UInt16)(cle[0]) * 256 + (UInt16)(cle[1]));
            Code();
            inter = res;

            // Each seed XORs the previous, already updated x1a0 entry with the next two key bytes
            // read as a big-endian word (cle[2]=1, cle[3]=2 gives 258).
            x1a0[1] = (UInt16)(x1a0[0] ^ ((UInt16)cle[2] * 256 + (UInt16)cle[3]));
            Code();
            inter = (UInt16)(inter ^ res);

            x1a0[2] = (UInt16)(x1a0[1] ^ ((UInt16)cle[4] * 256 + (UInt16)cle[5]));
            Code();
            inter = (UInt16)(inter ^ res);


            x1a0[3] = (UInt16)(x1a0[2] ^ ((UInt16)cle[6] * 256 + (UInt16)cle[7]));
            Code();
            inter = (UInt16)(inter ^ res);


            x1a0[4] = (UInt16)(x1a0[3] ^ ((UInt16)cle[8] * 256 + (UInt16)cle[9]));
            Code();
            inter = (UInt16)(inter ^ res);


            x1a0[5] = (UInt16)(x1a0[4] ^ ((UInt16)cle[10] * 256 + (UInt16)cle[11]));
            Code();
            inter = (UInt16)(inter ^ res);


            x1a0[6] = (UInt16)(x1a0[5] ^ ((UInt16)cle[12] * 256 + (UInt16)cle[13]));
            Code();
            inter = (UInt16)(inter ^ res);

            x1a0[7] = (UInt16)(x1a0[6] ^ ((UInt16)cle[14] * 256 + (UInt16)cle[15]));
            Code();
            inter = (UInt16)(inter ^ res);

            // i = 0
            i = 0;
        }



        /// <summary>
        /// In 16-bit wraparound math, with w = x1a0[i], it sets x1a2 = 346*w + 20021*(x1a2+i) +
        /// previous si. It stores w*20021+1 back in x1a0[i], keeps 346*w in si, puts their XOR in
        /// res and advances i, which Assemble resets after eight steps.
        /// </summary>
        private void Code()
        {

            dx = (UInt16)(x1a2 + i);
            ax = x1a0[i];
            cx = 346; // '0x015A;
            bx = 20021; // '0x4E35;

            // The swaps through tmp only move values between registers, and ax, si and dx each
            // hold different values in turn, so their order matters.
            tmp = ax;
            ax = si;
            si = tmp;

            tmp = ax;
            ax = dx;
            dx = tmp;
            if (ax != 0)
            {
                ax = (UInt16)(ax * bx);
            }

            tmp = ax;
            ax = cx;
            cx = tmp;

            if (ax != 0)
            {
                ax = (UInt16)(ax * si);
                cx = (UInt16)(ax + cx);
            }
            tmp = ax;
            ax = si;
            si = tmp;
            ax = (UInt16)(ax * bx);
            dx = (UInt16)(cx + dx);
            ax = (UInt16)(ax + 1);
            x1a2 = dx;

            x1a0[i] = ax;
            res = (UInt16)(ax ^ dx);
            i += 1;

        }


    }
}
