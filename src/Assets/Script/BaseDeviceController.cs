/*
 * Base class for scene devices: subclasses implement ExecuteCommand, and this class keeps
 * deviceType and a status string that UpdateStatus changes and logs. SendResponse tags each reply
 * with deviceName and passes it to NetworkManager, or writes it to the log with the status
 * upper-cased when no NetworkManager instance exists.
 */
using UnityEngine;

public abstract class BaseDeviceController : MonoBehaviour, IDeviceController
{
    [Header("设备配置")]
    public string deviceName = "未命名设备";
    public string deviceType = "generic";
    protected string currentStatus = "离线";
    // 必须实现的接口方法
    public abstract void ExecuteCommand(DeviceCommand command);

    // 父类提供的基础实现
    public virtual string GetDeviceType()
    {
        return deviceType;
    }

    public virtual string GetCurrentStatus()
    {
        return currentStatus;
    }

    public virtual void ResetDevice()
    {
        currentStatus = "已重置";
    }

    // 父类提供的辅助方法
    protected void UpdateStatus(string status)
    {
        currentStatus = status;
        Debug.Log($"{deviceName} 状态更新: {status}");
    }

    protected void LogAction(string action)
    {
        Debug.Log($"{deviceName} 执行: {action}");
    }

    // =================================================
    // 发送响应（经由NetworkManager，缺失时写日志）
    // =================================================
    protected void SendResponse(string status, string message)
    {
        // The device name is prefixed here, so a reply from the curtain reads, for example,
        // "[未命名设备] 窗帘停止".
        string result = $"[{deviceName}] {message}";
        if (NetworkManager.Instance != null)
            NetworkManager.Instance.SendResponse(status, result);
        else
            Debug.Log($"{status.ToUpper()} : {result}");
    }
}
