using System;
using System.Text;
using System.Drawing;

namespace RalvoBex.ReportMax
{
    class Barcode39:BarcodeBase
    {
        //+-------------------------------------
        //| Code39条码
        //+-------------------------------------
        /*
         * 函数功能：编码为39条码
         * 返 回 值：编码成功返回true，含无法编码的字符时返回false
         */
        public bool Encode39(string pszCodeIn)
        {
            //读取输入编码的长度，增加前后两个*,并转换为大写字母
            int iLenPszCodeIn = pszCodeIn.Length;
            String code = "*" + pszCodeIn + "*";
            code = code.ToUpper();

            int iIndex = 0;
            int iLastIndex = 0;
            iLenPszCodeIn = iLenPszCodeIn + 2;

            for (int i = 0; i < iLenPszCodeIn; i++)
            {
                iIndex = P_GetNarrowWideBarSpace39(code[i], iLastIndex);
                if (iIndex == 0)
                {
                    return false;
                }
                iLastIndex = iIndex;
            }
            //得到长度，记录在i_LenBuf
            i_LenBuf = iIndex;
            code = null;
            return true;
        }

        public int Draw39(Graphics g, int iX, int iY0, int iY1, Color clrBar, Color clrSpace, int iPenW, int nWidth, int nAlignment)
        { 
            return DrawBarcode(g, iX, iY0, iY1, iY1, clrBar, clrSpace, iPenW, nWidth, nAlignment);
        }
        /*
         * 函数功能：读取编码
         * 返 回 值：返回编码后的下标位置
         */
        private int P_GetNarrowWideBarSpace39(char ch, int nIndex)
        {
            //* Charset 39
            //
            //Character  Encoding    
            //1         wnnwnnnnwn     
            //2         nnwwnnnnwn     
            //3         wnwwnnnnnn     
            //4         nnnwwnnnwn     
            //5         wnnwwnnnnn     
            //6         nnwwwnnnnn     
            //7         nnnwnnwnwn     
            //8         wnnwnnwnnn     
            //9         nnwwnnwnnn     
            //0         nnnwwnwnnn     
            //A         wnnnnwnnwn     
            //B         nnwnnwnnwn     
            //C         wnwnnwnnnn     
            //D         nnnnwwnnwn     
            //E         wnnnwwnnnn     
            //F         nnwnwwnnnn     
            //G         nnnnnwwnwn     
            //H         wnnnnwwnnn     
            //I         nnwnnwwnnn     
            //J         nnnnwwwnnn     
            //K         wnnnnnnwwn     
            //L         nnwnnnnwwn     
            //M         wnwnnnnwnn     
            //N         nnnnwnnwwn     
            //O         wnnnwnnwnn     
            //P         nnwnwnnwnn     
            //Q         nnnnnnwwwn     
            //R         wnnnnnwwnn     
            //S         nnwnnnwwnn     
            //T         nnnnwnwwnn     
            //U         wwnnnnnnwn     
            //V         nwwnnnnnwn     
            //W         wwwnnnnnnn     
            //X         nwnnwnnnwn     
            //Y         wwnnwnnnnn     
            //Z         nwwnwnnnnn     
            //-         nwnnnnwnwn     
            //.         wwnnnnwnnn     
            //          nwwnnnwnnn	don't confuse with <space> 
            //*         nwnnwnwnnn     
            //$         nwnwnwnnnn     
            ///         nwnwnnnwnn     
            //+         nwnnnwnwnn     
            //%         nnnwnwnwnn     
            IntString[] as_ISTable = 
           {
                new IntString('1',/*wnnwnnnnwn*/ "wnnwnnnnwn"),	
                new IntString('2',/*nnwwnnnnwn*/ "nnwwnnnnwn"),	
                new IntString('3',/*wnwwnnnnnn*/ "wnwwnnnnnn"),	
                new IntString('4',/*nnnwwnnnwn*/ "nnnwwnnnwn"),	
                new IntString('5',/*wnnwwnnnnn*/ "wnnwwnnnnn"),	
                new IntString('6',/*nnwwwnnnnn*/ "nnwwwnnnnn"),	
                new IntString('7',/*nnnwnnwnwn*/ "nnnwnnwnwn"),	
                new IntString('8',/*wnnwnnwnnn*/ "wnnwnnwnnn"),	
                new IntString('9',/*nnwwnnwnnn*/ "nnwwnnwnnn"),	
                new IntString('0',/*nnnwwnwnnn*/ "nnnwwnwnnn"),	
                new IntString('A',/*wnnnnwnnwn*/ "wnnnnwnnwn"),	
                new IntString('B',/*nnwnnwnnwn*/ "nnwnnwnnwn"),	
                new IntString('C',/*wnwnnwnnnn*/ "wnwnnwnnnn"),	
                new IntString('D',/*nnnnwwnnwn*/ "nnnnwwnnwn"),	
                new IntString('E',/*wnnnwwnnnn*/ "wnnnwwnnnn"),	
                new IntString('F',/*nnwnwwnnnn*/ "nnwnwwnnnn"),	
                new IntString('G',/*nnnnnwwnwn*/ "nnnnnwwnwn"),	
                new IntString('H',/*wnnnnwwnnn*/ "wnnnnwwnnn"),	
                new IntString('I',/*nnwnnwwnnn*/ "nnwnnwwnnn"),	
                new IntString('J',/*nnnnwwwnnn*/ "nnnnwwwnnn"),	
                new IntString('K',/*wnnnnnnwwn*/ "wnnnnnnwwn"),	
                new IntString('L',/*nnwnnnnwwn*/ "nnwnnnnwwn"),	
                new IntString('M',/*wnwnnnnwnn*/ "wnwnnnnwnn"),	
                new IntString('N',/*nnnnwnnwwn*/ "nnnnwnnwwn"),	
                new IntString('O',/*wnnnwnnwnn*/ "wnnnwnnwnn"),	
                new IntString('P',/*nnwnwnnwnn*/ "nnwnwnnwnn"),	
                new IntString('Q',/*nnnnnnwwwn*/ "nnnnnnwwwn"),	
                new IntString('R',/*wnnnnnwwnn*/ "wnnnnnwwnn"),	
                new IntString('S',/*nnwnnnwwnn*/ "nnwnnnwwnn"),	
                new IntString('T',/*nnnnwnwwnn*/ "nnnnwnwwnn"),	
                new IntString('U',/*wwnnnnnnwn*/ "wwnnnnnnwn"),	
                new IntString('V',/*nwwnnnnnwn*/ "nwwnnnnnwn"),	
                new IntString('W',/*wwwnnnnnnn*/ "wwwnnnnnnn"),	
                new IntString('X',/*nwnnwnnnwn*/ "nwnnwnnnwn"),	
                new IntString('Y',/*wwnnwnnnnn*/ "wwnnwnnnnn"),	
                new IntString('Z',/*nwwnwnnnnn*/ "nwwnwnnnnn"),	
                new IntString('-',/*nwnnnnwnwn*/ "nwnnnnwnwn"),	
                new IntString('.',/*wwnnnnwnnn*/ "wwnnnnwnnn"),	
                new IntString(' ',/*nwwnnnwnnn*/ "nwwnnnwnnn"),	
                new IntString('*',/*nwnnwnwnnn*/ "nwnnwnwnnn"),	
                new IntString('$',/*nwnwnwnnnn*/ "nwnwnwnnnn"),	
                new IntString('/',/*nwnwnnnwnn*/ "nwnwnnnwnn"),	
                new IntString('+',/*nwnnnwnwnn*/ "nwnnnwnwnn"),	
                new IntString('%',/*nnnwnwnwnn*/ "nnnwnwnwnn")  
           };

            int i = 0, iLoopCount = 0;
            IntString its;
            iLoopCount = 44;
            for (i = 0; i < iLoopCount; i++)
            {
                its = as_ISTable[i];
                if (its.ch == ch)
                {
                    for (int j = 0; j < 10; j++)
                    {
                        if (its.psz[j] == 'w')
                        {
                            ia_Buf[nIndex] += 2;
                        }
                        if (j % 2 == 0) ia_Buf[nIndex]++;
                        nIndex++;
                    }
                    return nIndex;
                }
            }
            return 0;
        }
    }
}
