/*
 * Fills in and publishes a Facebook Marketplace item listing by driving a Chrome browser from
 * command-line arguments. The program expects at least seven arguments: image paths, title,
 * description, price, a condition step count, tags and a category step count, in indexes 0 through
 * 6. It opens the create-item page, uploads each image, then fills each form field in page order.
 * Fixed sleeps give the page time to react between steps. After Publish it waits, closes the
 * browser and waits for a key.
 */
using System;
using System.Linq;
using OpenQA.Selenium;
using OpenQA.Selenium.Chrome;
using OpenQA.Selenium.Interactions;
using System.Threading;
using System.IO;


namespace ChromeDriverExample
{
    class Program
    {
        static void Main(string[] args)
        {
            ChromeOptions options = new ChromeOptions();
            // Points Chrome at the local user's own profile directory, so the browser starts with
            // that profile's stored data, such as an existing login.
            options.AddArgument("--user-data-dir=" + Environment.GetEnvironmentVariable("USERPROFILE") + "\\AppData\\Local\\Google\\Chrome\\User Data");

            // Disposing the driver at the end of this block closes the browser, so every page step
            // must come before it.
            using (IWebDriver driver = new ChromeDriver(options))
            {
               driver.Navigate().GoToUrl("https://www.facebook.com/marketplace/create/item");
               Actions actions = new Actions(driver);

                Console.WriteLine("Page title is: " + driver.Title);
                Thread.Sleep(5000);
                
            // Parse the input for file paths separated by commas
            // Fetch all pictures
        
            using (StringReader reader = new StringReader(args[0].Trim()))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    // Each line of args[0] may hold several comma-separated paths. For example,
                    // "a.jpg, b.jpg" yields two uploads after trimming: "a.jpg" and "b.jpg".
                    var filePaths = line.Split(',');
                    foreach (var filePath in filePaths)
                    {
                        var trimmedFilePath = filePath.Trim();
                        Console.WriteLine("Processing file: " + trimmedFilePath);

                        // Each path is sent to the first file input on the page. The script makes
                        // that input visible and clears its value so SendKeys can attach one file
                        // at a time.
                        IWebElement fileInput = driver.FindElement(By.CssSelector("input[type='file']"));
                        ((IJavaScriptExecutor)driver).ExecuteScript("arguments[0].style.display = 'block';", fileInput);
                        ((IJavaScriptExecutor)driver).ExecuteScript("arguments[0].value = '';", fileInput);
                        fileInput.SendKeys(trimmedFilePath);
                        Thread.Sleep(100);
                    }
                    Console.WriteLine();
                }
            }
            Console.WriteLine(args.Count());




                driver.FindElement(By.CssSelector("[aria-label=Category]")).Click();
                // int.Parse throws on text that is not a number. A value of 3 presses Tab three
                // times before Enter picks the focused category.
                var category = int.Parse(args[6]);
                for (int i = 0; i < category; i++)
                {

                actions.KeyDown(Keys.Tab);
                actions.Perform();
                Console.WriteLine(i);
                }
                actions.KeyDown(Keys.Enter);
                actions.Perform();



// ---TITLE---
                driver.FindElement(By.CssSelector("[aria-label=Title]")).SendKeys(args[1]);
                Console.WriteLine('1');
                Thread.Sleep(1000);


//  DEBUGGEN
                Console.WriteLine(args[0]);
                Console.WriteLine(args[1]);
                Console.WriteLine(args[2]);
                Console.WriteLine(args[3]);
                Console.WriteLine(args[4]);
                Console.WriteLine(args[5]);
                Console.WriteLine(args[6]);
                Console.WriteLine('2');

            Console.WriteLine('3');
                Thread.Sleep(5000);
// ---DESCRIPTION---
                driver.FindElement(By.CssSelector("[aria-label=Description]")).SendKeys(args[2]);
                Console.WriteLine('4');
                Thread.Sleep(1000);
// ---PRICE---
                driver.FindElement(By.CssSelector("[aria-label=Price]")).SendKeys(args[3]);
                Console.WriteLine('5');
                Thread.Sleep(1000);
                Console.WriteLine('6');
                Thread.Sleep(500);
// ---CONDITION---
                driver.FindElement(By.CssSelector("[aria-label=Condition]")).Click();                
            
                // The condition works the same way with Down arrows. For example, 2 presses Down
                // twice, then Enter selects the option.
                var condition = int.Parse(args[4]);
                for (int i = 0; i < condition; i++)
                {
                actions.KeyDown(Keys.Down);
                actions.Perform();
                Console.WriteLine(i);
                }
                actions.KeyDown(Keys.Enter);
                actions.Perform();
 // ---TAGS--- 
                Thread.Sleep(1000);
                // Enter after typing commits the typed text as a tag.
                driver.FindElement(By.CssSelector("[aria-label='Product tags']")).SendKeys(args[5]);

                Thread.Sleep(500);
                actions.KeyDown(Keys.Enter);
                actions.Perform();


                Console.WriteLine('7');
                driver.FindElement(By.CssSelector("[aria-label='Next']")).Click();

                Thread.Sleep(500);
                driver.FindElement(By.CssSelector("[aria-label='Publish']")).Click();
             

                // The ten-second pause lets publishing proceed before the driver is disposed.
                Thread.Sleep(10000);


        }
        
        // Runs after the browser has already been closed.
        Console.WriteLine("Script has finished. Press any key to exit.");
        Console.ReadKey();
    }
}
}
