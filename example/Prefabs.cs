using UnityEngine;

/// <summary>
/// The prefabs the scene's GameController spawns: the platform ("p_reg"), the tube and the shot
/// ball. Each is built in code and marked as an asset, so only its spawned copies are live.
/// </summary>
public static class Prefabs
{
    public static GameObject Platform()
    {
        GameObject root = Build.Node("p_reg", null);
        Animation anim = root.AddComponent<Animation>();
        PlatformController platform = root.AddComponent<PlatformController>();

        // Six sectors around the centre, like slices of a disc lying in the platform's x-z plane.
        Material material = new Material();
        for (int i = 0; i < 6; i++)
        {
            float angle = i * 60f;
            float rad = angle * Mathf.Deg2Rad;
            GameObject sector = Build.Node("sector" + i, root.transform);
            sector.tag = "platform";
            sector.transform.localPosition = new Vector3(0.3f * Mathf.Cos(rad), 0f, 0.3f * Mathf.Sin(rad));
            sector.transform.localRotation = Quaternion.Euler(0f, -angle, 0f);
            sector.AddComponent<MeshRenderer>().sharedMaterial = material;
            sector.AddComponent<MeshCollider>();
            Rigidbody body = sector.AddComponent<Rigidbody>();
            body.useGravity = false;
            body.isKinematic = true;
        }

        GameObject spot = Build.Node("spot", root.transform);
        spot.tag = "spot";
        spot.transform.localPosition = new Vector3(0f, 0.5f, 0f);
        spot.AddComponent<SphereCollider>().isTrigger = true;
        spot.AddComponent<MeshRenderer>().sharedMaterial = new Material();

        GameObject shooter = Build.Node("shooter", root.transform);
        shooter.transform.localPosition = new Vector3(0f, 0.5f, 0f);
        GameObject trigger = Build.Node("trigger", shooter.transform);
        trigger.tag = "shooter";
        trigger.AddComponent<BoxCollider>().isTrigger = true;
        Transform barrel = Build.Node("barrel", shooter.transform).transform;
        barrel.localPosition = new Vector3(0f, 1f, 0f);

        GameObject checker = Build.Node("checker", root.transform);
        checker.AddComponent<MeshRenderer>().sharedMaterial = new Material();

        TextMesh scoreText = Build.Add<TextMesh>("scoreText", root.transform);
        scoreText.transform.localPosition = new Vector3(0f, 2f, 0f);
        TextMesh flavorText = Build.Add<TextMesh>("flavorText", root.transform);
        flavorText.transform.localPosition = new Vector3(0f, 3f, 0f);

        Build.Set(platform,
            "radius", 3f,
            "colors", Scene.Colors(),
            "moveAmplitude", 25f,
            "moveSpeed", 3f,
            "fadeDuration", 0.3f,
            "anim", anim,
            "scoreText", scoreText,
            "flavorText", flavorText,
            "spot", spot,
            "shooter", shooter,
            "shooterBarrel", barrel,
            "checker", checker);

        Engine.MakeAsset(root);
        return root;
    }

    public static GameObject Tube()
    {
        GameObject root = Build.Node("tube", null);
        GameObject mesh = Build.Node("mesh", root.transform);
        mesh.AddComponent<MeshRenderer>().sharedMaterial = new Material();

        Engine.MakeAsset(root);
        return root;
    }

    public static GameObject ShotBall()
    {
        GameObject root = Build.Node("shotBall", null);
        root.AddComponent<MeshRenderer>().sharedMaterial = new Material();
        root.AddComponent<TrailRenderer>();

        Engine.MakeAsset(root);
        return root;
    }
}
