using System;
using System.Resources;
using System.Text;
using System.Windows.Forms;
using PelleRa.Public;
using PelleRa.CPD_Objects;
using PelleRa.STComp05;
using PelleRa.STComp04;

namespace PelleRa
{
    /// <summary>
    /// Holds the state of one HttpWebRequest while its response is read: the request, the response,
    /// its stream and a read buffer.
    /// </summary>
    public class RequestState
    {
        const int BUFFER_SIZE = 1024;

        /// <summary>
        ///  Bufer na dane
        /// </summary>
        public StringBuilder requestData;

        /// <summary>
        /// Bufer na tworzenie Singiel
        /// </summary>
        public byte[] BufferRead;

        /// <summary>
        /// Esencja ¿¹dania w sieci
        /// </summary>
        public System.Net.HttpWebRequest request;

        /// <summary>
        /// Obs³ugiwanie odpowiedzi od serwera
        /// </summary>
        public System.Net.HttpWebResponse response;

        /// <summary>
        /// Strumieñ odpowiedzi od serwera
        /// </summary>
        public System.IO.Stream streamResponse;

        /// <summary>
        /// Konstruktor obiektu RequestState
        /// </summary>
        public RequestState()
        {
            // Each read from streamResponse fills at most BUFFER_SIZE (1024) bytes. requestData
            // starts empty.
            BufferRead = new byte[BUFFER_SIZE];
            requestData = new StringBuilder(String.Empty);
            request = null;
            streamResponse = null;
        }
    }
}
