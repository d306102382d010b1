using System;
using System.Windows.Forms;

namespace DallaTor
{
    public class AppDomainManager
    {
    }
}
