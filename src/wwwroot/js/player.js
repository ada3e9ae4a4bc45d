// Functions that PlayPage and VideoPlayer call through JS interop.
function preparejscode() {
    document.getElementById("inputfile").addEventListener("change", e => {
        const file = e.target.files[0];
        DotNet.invokeMethodAsync("lantato", "staticchangevideoto", URL.createObjectURL(file), file.name);
    });
    document.getElementById("videoplayer").addEventListener("timeupdate", e => {
        DotNet.invokeMethodAsync("lantato", "statictimechanged", e.target.currentTime);
    });
}

function changesource(url) {
    const player = document.getElementById("videoplayer");
    player.querySelector("source").src = url;
    player.load();
}

function playerclientwidth() {
    return document.getElementById("videoplayer").clientWidth;
}

function playerclientheight() {
    return document.getElementById("videoplayer").clientHeight;
}

function setcurrenttime(time) {
    document.getElementById("videoplayer").currentTime = time;
}

async function downloadFileFromStream(fileName, streamReference) {
    const url = URL.createObjectURL(new Blob([await streamReference.arrayBuffer()]));
    const link = document.createElement("a");
    link.href = url;
    link.download = fileName;
    link.click();
    URL.revokeObjectURL(url);
}
