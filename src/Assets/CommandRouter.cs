/*
 * Keeps one persistent router that maps lowercase device-type strings to IDeviceController
 * instances and forwards each incoming DeviceCommand to the matching one. On Start it scans every
 * MonoBehaviour in the scene and registers those that implement the interface. Controllers can
 * also add or remove themselves through RegisterController and UnregisterController. After
 * routing, it reports success or an unknown-device error through NetworkManager.Instance.
 */
using UnityEngine;
using System.Collections.Generic;

public class CommandRouter : MonoBehaviour
{
    public static CommandRouter Instance { get; private set; }

    // 存储所有注册的设备控制器
    private Dictionary<string, IDeviceController> deviceControllers = new Dictionary<string, IDeviceController>();

    /// <summary>
    /// A second router that wakes while Instance already points to another one destroys its own
    /// GameObject and returns early, so the first router and its registry survive scene loads.
    /// </summary>
    private void Awake()
    {
        // 单例模式
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    private void Start()
    {
        // 自动注册所有场景中的设备控制器
        InitializeDeviceControllers();
    }

    // 初始化并自动注册所有设备控制器
    private void InitializeDeviceControllers()
    {
        // 查找场景中所有实现了IDeviceController的组件
        MonoBehaviour[] allObjects = FindObjectsOfType<MonoBehaviour>();
        foreach (var obj in allObjects)
        {
            if (obj is IDeviceController controller)
            {
                // 获取设备类型并注册
                string deviceType = controller.GetDeviceType().ToLower();
                // Indexer assignment lets a later controller with the same lowercased type replace
                // an earlier one instead of throwing; for example, objects reporting "TV" and "tv"
                // leave only the one found last.
                deviceControllers[deviceType] = controller;
                Debug.Log($"✅ 自动注册设备控制器: {deviceType}");
            }
        }
    }

    // 接收指令并路由到对应设备
    public void RouteCommand(DeviceCommand cmd)
    {
        // A null command or an empty device name only logs a warning; no network response is sent.
        if (cmd == null || string.IsNullOrEmpty(cmd.device))
        {
            Debug.LogWarning("无效的命令格式");
            return;
        }

        // 转换为小写匹配
        string deviceType = cmd.device.ToLower();
        
        // 检查是否有对应的控制器
        if (deviceControllers.TryGetValue(deviceType, out IDeviceController controller))
        {
            // The success response goes out once ExecuteCommand returns, whatever outcome the
            // controller itself reports.
            controller.ExecuteCommand(cmd);
            // 发送成功响应
            NetworkManager.Instance.SendResponse("success", $"命令已路由到 {deviceType}: {cmd.command}");
        }
        else
        {
            Debug.LogWarning($"⚠️ 未找到设备控制器: {deviceType}");
            NetworkManager.Instance.SendResponse("error", $"未知设备类型: {deviceType}");
        }
    }

    // 注册控制器（可选手动调用）
    public void RegisterController(string deviceType, IDeviceController controller)
    {
        // Lowercasing here keeps manual keys consistent with the scene scan and with the lookups
        // in RouteCommand.
        deviceControllers[deviceType.ToLower()] = controller;
    }

    // 注销控制器
    public void UnregisterController(string deviceType)
    {
        deviceControllers.Remove(deviceType.ToLower());
    }
}
