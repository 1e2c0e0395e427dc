using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;

namespace Ralleria.VOCALOID.VOCALOID5
{                                      
    public static class IpcController
    {
        public static void RegisterServerChannel(string portName, string handleName, IpcHandler handler)
        {
            ChannelServices.RegisterChannel(new IpcServerChannel(portName), true);
            RemotingServices.Marshal(handler, handleName, typeof(IpcHandler));
        }
        public static IpcHandler RegisterClientChannel(string portName, string handleName)
        {
            try
            {
                ChannelServices.RegisterChannel(new IpcClientChannel(), true);
                // GetObject only builds a proxy and does not contact the server. An absent server
                // therefore shows up at the first call, not as a null result here.
                return (IpcHandler)Activator.GetObject(typeof(IpcHandler),
                    string.Format("ipc://{0}/{1}", portName, handleName));
            }
            catch(Exception)
            {
                return null;
            }
        }
    }

    public class IpcHandler : MarshalByRefObject
    {
        public event StartupEventDelegate startupEvent;
        public delegate void StartupEventDelegate(string[] args);
        public void StartupEventCall(string[] args)
        {
            startupEvent?.Invoke(args);
        }
        // サーバとの通信が切れないように、サーバの生成したインスタンスを使用する
        // nullを返すと、メソッド実行のたびに新しいインスタンスが作ることになり、
        // また、サーバの生成したインスタンスとイベント結合ができないため、
        // nullを返すようにオーバーライドする
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
